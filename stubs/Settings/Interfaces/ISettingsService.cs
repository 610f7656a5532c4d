// Stand-in for the outside library's settings store contract: named text values.
namespace SoldeNiaTools.Settings.Interfaces
{
    public interface ISettingsService
    {
        bool TryLoad(string key, out string value);

        void Update(string key, string value);
    }
}
