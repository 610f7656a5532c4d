// Stand-in for the outside library's loader contract: gives a result for a key (a help text, a tag list).
namespace SoldeNiaTools.Interfaces
{
    public interface ILoader<TResult, TKey>
    {
        TResult Load(TKey key);
    }
}
