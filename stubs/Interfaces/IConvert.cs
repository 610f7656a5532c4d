// Stand-in for the outside library's text converter contract: received text to a property value.
namespace SoldeNiaTools.Interfaces
{
    public interface IConvert
    {
        bool TryConvert(string value, out object result);
    }
}
