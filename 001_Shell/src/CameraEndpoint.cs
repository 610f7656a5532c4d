/*
 * A sealed type whose only constructor takes an IP address and stores nothing.
 */
using System.Net;

public sealed class CameraEndpoint
{
    #region Constructors

    public CameraEndpoint(IPAddress ipAddress)
    {
    }

    #endregion Constructors
}
