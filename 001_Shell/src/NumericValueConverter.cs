/// <summary>
/// Returns numeric text unchanged and anything else as -1; TryConvert reports success in every
/// case.
/// </summary>
public sealed class NumericValueConverter : SoldeNiaTools.Interfaces.IConvert
{
    public NumericValueConverter()
    {
        
    }

    public bool TryConvert(string text, out object result)
    {
        if (!double.TryParse(text.ToString(), out double g))
        {
            result = -1;
            return true;
        }
        result = text;
        return true;
    }
}
