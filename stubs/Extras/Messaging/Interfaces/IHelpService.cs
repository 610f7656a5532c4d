// Stand-in for the outside library's help-text service contract (held and passed only).
namespace SoldeNiaTools.Extras.Messaging.Interfaces
{
    public interface IHelpService
    {
    }
}
