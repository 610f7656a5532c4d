// Stand-in for the outside library's live-video defaults.
namespace SoldeNiaTools.SoldeNiaLive
{
    public static class df
    {
        public const string CAMERA_NAME = "Camera";
    }
}
