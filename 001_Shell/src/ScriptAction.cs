/// <summary>
/// Script commands; the name of the last three is sent as the verb ("scripting Stop").
/// </summary>
public enum ScriptAction
{
    Run,
    New,
    Delete,
    Stop,
    Cancelwhen,
    Cancelconcurrent,
}
