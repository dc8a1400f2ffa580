/*
 * Network settings for a Flex device, posted as JSON to the network path. Null strings are left
 * out of the body, but DHCP, NetworkType and SecurityMode are value types, so they are always
 * sent.
 */
namespace gc_commons.HttpModels.Flex
{
    public class Network : PostableModel
    {
        /// <summary>
        /// These are the values for SecurityMode, and the TYPE_ constants below are the values for
        /// NetworkType.
        /// </summary>
        public const int SECURITY_OPEN = 0;
        public const int SECURITY_WEP = 1;
        public const int SECURITY_WPA = 2;
        public const int SECURITY_WPA2 = 3;
        public const int TYPE_INFRASTRUCTURE = 1;
        public const int TYPE_ADHOC = 2;

        protected override string PATH { get { return "/api/v1/network/"; } }
        protected override string QUERY { get { return null; } }

        public bool DHCP { get; set; }
        public string Gateway { get; set; }
        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string PrimaryDNSServer { get; set; }
        public string SecondaryDNSServer { get; set; }
        public string NetBIOSName { get; set; }
        public int NetworkType { get; set; }
        public string Ssid { get; set; }
        public int SecurityMode { get; set; }
        public string SecurityKey { get; set; }
    }
}
