// Stand-in for the outside library's network camera service (used only as a property type).
namespace SoldeNiaTools.SoldeNiaLive.ViewModels
{
    public class OnvifCameraService
    {
    }
}
