using System.Net;

/// <summary>
/// Options for an IP address
/// </summary>
public sealed class IpAddressOptions
{
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="address">the IP address</param>
	public IpAddressOptions(IPAddress address)
	{
	}
}
