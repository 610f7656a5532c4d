// Stand-in for the outside library's live-video contracts: a preview input, a live source, a file source, an input detector.
namespace SoldeNiaTools.SoldeNiaLive.Interfaces
{
    public interface IPreviewInput
    {
    }

    public interface ILiveSource : IPreviewInput
    {
    }

    public interface IFileClass : IPreviewInput
    {
    }

    public interface IInputDetector
    {
    }
}
