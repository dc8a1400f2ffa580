/*
 * Extends GettableModel so that a model can send its own public properties as JSON, by POST or
 * PUT, to PATH on a device. Whatever the device replies, success or error, is returned wrapped in
 * a Response. A subclass supplies PATH and may override Timeout.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;

namespace gc_commons.HttpModels
{
    public abstract class PostableModel : GettableModel
    {
        /// <summary>
        /// This is the number of milliseconds before the request is given up; GC200 Format raises
        /// it to 20000.
        /// </summary>
        protected virtual int Timeout
        {
            get
            {
                return 5000;
            }
        }
        public Response Post(String IPAddress, String authKey = null)
        {
            return this.Send(IPAddress, "POST", authKey);
        }

        public Response Put(String IPAddress, String authKey = null)
        {
            return this.Send(IPAddress, "PUT", authKey);
        }

        private Response Send(String IPAddress, String method, String authKey = null)
        {
            // Only PATH forms this URL; QUERY is appended only by Get.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri("http://" + IPAddress + PATH));
            request.Timeout = Timeout;
            request.Accept = "application/json";
            request.ContentType = "application/json";
            if (authKey != null)
                request.Headers.Add("Authorization", "HostID " + authKey);
            request.Method = method;

            JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

            // Protected members such as PATH and Timeout are not serialized, and null values are
            // dropped. So a model with no public properties sends {}, and LEDPattern sends just
            // its sequence.
            String output = JsonConvert.SerializeObject(this, Formatting.None, settings);
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(output);
            }
            try
            {
                // An error status raises WebException rather than returning normally, so those
                // replies are read in the catch below.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Response r = new Response(response);
                // Response reads the body in its constructor, so the body is already captured when
                // the response is closed.
                response.Close();
                return r;
            }
            catch (WebException e)
            {
                // A timeout or a dropped connection brings no response: a Response without a
                // status tells of the failure.
                if (e.Response == null)
                {
                    return new Response { StatusDescription = e.Message };
                }
                // The error reply, for example a 404 with its body, is returned like any other
                // reply, so callers check Success instead of catching exceptions.
                using (var response = (HttpWebResponse)e.Response)
                {
                    return new Response(response);
                }
            }
        }
    }
}
