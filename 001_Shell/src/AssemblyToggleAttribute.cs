/// <summary>
/// Assembly-level attribute, allowed once per assembly and not inherited, whose constructor stores
/// a boolean and records that one was given.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
internal sealed class AssemblyToggleAttribute : System.Attribute
{
	private readonly bool _value;
	private readonly bool _isSet;

	//PUBLIC CONSTRUCTORS
	public AssemblyToggleAttribute(bool value)
	{
		_value = value;
		_isSet = true;
	}
}
