// Stand-in for the outside library's value converter contract: any value to a property value.
namespace SoldeNiaTools.Interfaces
{
    public interface IPropertyConverter
    {
        bool TryConvert(object value, out object result);
    }
}
