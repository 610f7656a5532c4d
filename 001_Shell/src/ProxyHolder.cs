/*
 * Holds a static proxy reference and a static string read from resources.
 */
using MLPROXYLib;

public sealed class ProxyHolder
{
    private static CoMLProxyClass coMLProxy;
    public ProxyHolder()
    {

    }

    private static string _GetValue = ResourceStrings.agp(222094676);
}
