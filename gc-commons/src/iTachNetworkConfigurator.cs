using System.IO;
using System.Net;
using System.Text;

namespace gc_commons {
    /// <summary>
    /// Configuration for GC Flex Ethernet.
    /// </summary>
    public static class iTachNetworkConfigurator {
        private const int SECURITY_OPEN = 0;
        private const int SECURITY_WPA = 1;
        private const int SECURITY_WEP64 = 2;
        private const int SECURITY_WEP128 = 3;

        /// <summary>
        /// Configure the device with given ip.
        /// </summary>
        /// <param name="CurrentIPAddress">Current Address. For the first call, this is the IP given by DHCP host.</param>
        /// <param name="MACAddress">MACAddress label. Often the bottom of the unit.</param>
        /// <param name="config">The configuration.</param>
        public static void Configure(string CurrentIPAddress, string MACAddress, iTachNetworkConfig config) {
            //We can hit the config.htm interface on the device with a web request.
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create("http://" + CurrentIPAddress + "/config.htm");
            //We must set the method to POST
            request.Method = "POST";
            // Browser-like headers sent along with the form post.
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.Headers.Add("Accept-Language", "en-us,en;q=0.5");
            request.Headers.Add("Accept-Encoding", "gzip,deflate");
            request.Headers.Add("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7");
            //This must match config.htm
            request.Referer = string.Format("http://{0}/config.htm", CurrentIPAddress);
            //Just use a string builder to build the on form parameters
            var bFormBody = buildFormBody(config, MACAddress);
            //It's a post method, so use get request stream; it is closed even when a write fails
            using (Stream requestStream = request.GetRequestStream()) {
                //Write the form body to the request stream as we do a post
                foreach (byte b in bFormBody) {
                    // Writes the body one byte at a time to the request stream.
                    requestStream.WriteByte(b);
                }
            }
            //We should get a successful web response, hopefully the same HTML as a browser gets.
            //The response and its reader are closed even when the read fails.
            using (WebResponse response = request.GetResponse())
            using (var streamReader = new StreamReader(response.GetResponseStream())) {
                //Walk the response. 
                streamReader.ReadToEnd();
                // The response body is read fully and discarded. Only the lack of an exception signals
                // success.
            }
        }

        /// <summary>
        /// LOCK and DHCP are sent only when set, like unchecked boxes in an HTML form. Every field
        /// ends in '&amp;', and clksubmit comes last without one.
        /// </summary>
        private static byte[] buildFormBody(iTachNetworkConfig config, string MAC) {
            //Just string builder and string concatenation.
            StringBuilder builder = new StringBuilder();
            if (config.locked) {
                AddAttribute(builder, "LOCK", "on");
            }
            if (config.DHCP) {
                AddAttribute(builder, "DHCP", "on");
            }
            AddAttribute(builder, "MAC", MAC);
            AddAttribute(builder, "IP", config.IPAddress);
            AddAttribute(builder, "MASK", config.SubnetMask);
            //Wired/Wireless selector.
            AddAttribute(builder, "NetType", "0"); //Write as wired.
            AddAttribute(builder, "SSID", config.SSID);
            int mode = config.SecurityMethod;
            // Values above 0 are shifted up by one, so 1, 2, 3 become 2, 3, 4, and 0 stays 0.
            if(mode > 0) {
                mode++;
            }
            AddAttribute(builder, "Security", mode.ToString());
            AddAttribute(builder, "WEPAUTH", config.WEPAuth.ToString());
            AddAttribute(builder, "WEPINDEX", config.WEPKeyIndex.ToString());
            AddAttribute(builder, "Key1", config.Key1);
            AddAttribute(builder, "Key2", config.Key2);
            AddAttribute(builder, "Key3", config.Key3);
            AddAttribute(builder, "Key4", config.Key4);
            AddAttribute(builder, "PASSPHRASE", config.Passphrase);
            builder.Append("clksubmit=Save");
            // The body is encoded as UTF-8.
            return GCConnect.StrToByteArray(builder.ToString());
        }

        /// <summary>
        /// The value is form-encoded: a space becomes '+', and '&amp;', '=', '+' and the like
        /// become %XX escapes. A null value is written empty.
        /// </summary>
        private static void AddAttribute(StringBuilder builder, string key, string attribute) {
            builder.Append(key + "=" + WebUtility.UrlEncode(attribute) + "&");
        }
    }

    /// <summary>
    /// Configuration for Flex Ethernet
    /// </summary>
    public class iTachNetworkConfig
    {
        private const int SECURITY_OPEN = 0;
        private const int SECURITY_WEP = 1;
        private const int SECURITY_WPA = 2;
        private const int SECURITY_WPA2 = 3;
        private const int WEPAUTH_NONE = 0;
        private const int WEPAUTH_SHAREDKEY = 1;

        /// <summary>
        /// The settings are locked.
        /// </summary>
        public bool locked { get; set; }
        /// <summary>
        /// DHCP Enabled. 
        /// </summary>
        public bool DHCP { get; set; }
        /// <summary>
        /// The static IP or the DHCP assigned address.
        /// </summary>
        /// <returns></returns>
        public string IPAddress { get; set; }
        /// <summary>
        /// Standard subnet mask
        /// </summary>
        /// <returns></returns>
        public string SubnetMask { get; set; }
        /// <summary>
        /// Standard Wi-Fi only
        /// </summary>
        /// <returns></returns>
        public string SSID { get; set; }
        /// <summary>
        /// Need to select
        /// </summary>
        public int SecurityMethod { get; set; }
        /// <summary>
        /// For WEP
        /// </summary>
        public string Key1 { get; set; }
        /// <summary>
        /// For WEP
        /// </summary>
        public string Key2 { get; set; }
        /// <summary>
        /// For WEP
        /// </summary>
        public string Key3 { get; set; }
        /// <summary>
        /// For WEP
        /// </summary>
        public string Key4 { get; set; }
        /// <summary>
        /// For WPA/WPA2
        /// </summary>
        public string Passphrase { get; set; }
        
        public int WEPAuth { get; set; }
        
        public int WEPKeyIndex { get; set; }
    }
}
