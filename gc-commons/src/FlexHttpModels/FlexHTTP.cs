using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;

namespace gc_commons.FlexHttpModels
{
    public class Code : PostableModel
    {
        /// <summary>
        /// Starts at port 1; setIrPort(3) changes it to "/api/v1/irports/3/sendir". Being a private
        /// field, it is not serialized into the body.
        /// </summary>
        private string path = "/api/v1/irports/1/sendir";
        public int frequency { get; set; }
        public string irCode { get; set; }
        public string preamble { get; set; }
        public int repeat { get; set; }
        protected override string PATH
        {
            get
            {
                return path;
            }
        }
        public void setIrPort(int irport)
        {
            path = "/api/v1/irports/" + irport + "/sendir";
        }
    }



    /// <summary>
    /// Has no public properties, so the POST body is "{}".
    /// </summary>
    internal class Format : PostableModel
    {
        protected override string PATH
        {
            get
            {
                return "/api/v1/disk/format/";
            }
        }
    }
    public abstract class GettableModel
    {
        protected abstract string PATH
        {
            get;
        }

        public T Get<T>(string IPAddress)
        {

            // The address is pasted in as text, so "host:8080" also works; PATH supplies the
            // leading slash.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri("http://" + IPAddress + PATH));
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "GET";

            string responseBody;
            using (WebResponse response = request.GetResponse())
            {
                responseBody = new StreamReader(response.GetResponseStream()).ReadToEnd();
            }

            return JsonConvert.DeserializeObject<T>(responseBody);


        }
    }
    public class Network : PostableModel
    {
        protected override string PATH
        {
            get
            {
                return "/api/v1/network/";
            }
        }
        /// <summary>
        /// Values for SecurityMode.
        /// </summary>
        public const int SECURITY_OPEN = 0;
        public const int SECURITY_WEP = 1;
        public const int SECURITY_WPA = 2;
        public const int SECURITY_WPA2 = 3;

        /// <summary>
        /// Values for NetworkType.
        /// </summary>
        public const int TYPE_INFRASTRUCTURE = 1;
        public const int TYPE_ADHOC = 2;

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
    public abstract class PostableModel : GettableModel
    {

        public HttpWebResponse Post(string IPAddress)
        {
            return Send(IPAddress, "POST");
        }

        public HttpWebResponse Put(string IPAddress)
        {
            return Send(IPAddress, "PUT");
        }
        private HttpWebResponse Send(string IPAddress, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri("http://" + IPAddress + PATH));
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = method;

            // Only null properties are dropped, so int properties such as repeat are always sent,
            // as 0 when unset.
            string jsonSerialized = JsonConvert.SerializeObject(this, Formatting.None,
                 new JsonSerializerSettings
                 {
                     NullValueHandling = NullValueHandling.Ignore
                 });

            // Disposing the writer flushes and closes the body before GetResponse is called.
            using (Stream stream = request.GetRequestStream())
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(jsonSerialized);
            }

            // The response is returned open, so the caller must dispose it.
            return (HttpWebResponse)request.GetResponse();
        }
    }
    public class Version : GettableModel
    {
        protected override string PATH
        {
            get
            {
                return "/api/v1/version/";
            }
        }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Host { get; set; }
        public string FirmwareVersion { get; set; }

    }
}
