// Stand-in for the outside library's dialog texts of the network settings.
namespace SoldeNiaTools.Extras.Resources
{
    public static class ResourceExString
    {
        public const string NOTICE = "Setting a static address may make the device unreachable. Continue?";
        public const string CONFIRM = "Confirm";
        public const string DHCP_SUCCESS = "DHCP is enabled.";
        public const string MISSING_IP = "Please enter a valid IP address.";
        public const string MISSING_SUBNET = "Please enter a valid subnet mask.";
        public const string MISSING_DNS = "Please enter a valid DNS server.";
        public const string MISSING_DNS2 = "Please enter a valid second DNS server or leave it empty.";
        public const string FAILED_TO_SET = "The address could not be set.";
        public const string ADDRESS_SUCCESS = "The address is set.";
    }
}
