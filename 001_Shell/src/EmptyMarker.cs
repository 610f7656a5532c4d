/// <summary>
/// A sealed class with no members, carrying no data or behavior.
/// </summary>
public sealed class EmptyMarker
{
}
