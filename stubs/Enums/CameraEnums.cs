// Stand-in for the outside library's camera enums (members as the callers name them).
namespace SoldeNiaTools.Enums
{
    public enum VideoFormat
    {
        _360p60 = 1,
        _480p30,
        _1080p30,
        _2160p30,
    }

    public enum LensType
    {
    }

    public enum PowerRail
    {
        Video = 1,
    }

    public enum StrobeStates
    {
        Off,
        On,
    }

    public enum RayfinClockMode
    {
    }

    public enum DeploymentEnvironments
    {
        Development,
        Production,
    }
}
