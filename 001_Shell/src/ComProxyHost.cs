/*
 * Keeps one static proxy instance and a key string at class level, shared process-wide.
 */
using MLPROXYLib;

public sealed class ComProxyHost
{
    private static CoMLProxyClass proxy;

    private static string proxyKey = "<proxy-key>";
}
