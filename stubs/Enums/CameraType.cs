// Stand-in for the outside library's camera generations.
namespace SoldeNiaTools.Enums
{
    public enum CameraType
    {
        NONE,
        C10,
        C15,
    }
}
