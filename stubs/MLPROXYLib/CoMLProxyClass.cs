// Stand-in for the video renderer's proxy COM class (a host program; held in fields only).
namespace MLPROXYLib
{
    public class CoMLProxyClass
    {
    }
}
