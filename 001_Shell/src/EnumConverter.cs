/*
 * Parses a value's text into a member of enumType with Enum.Parse, which accepts member names or
 * numeric strings; any exception, including one from an unset enumType, yields false and a null
 * result.
 */
using System;
using SoldeNiaTools.Interfaces;

public partial class EnumConverter : IConvert, IPropertyConverter
{
    protected Type enumType;

    public bool TryConvert(object value, out object result)
    {
        result = null;
        try
        {
            result = Enum.Parse(enumType, value.ToString());
            return true;
        }
        catch
        {
            return false;
        }
    }

    public bool TryConvert(string value, out object result)
    {
        result = null;
        try
        {
            result = Enum.Parse(enumType, value);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
