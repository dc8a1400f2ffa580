/*
 * Captures a device's HTTP status and body text so that callers can decide what happened without
 * holding the live response.
 */
using System.IO;
using System.Net;

namespace gc_commons.HttpModels
{
    public class Response
    {
        public Response(HttpWebResponse response)
        {
            StatusCode = response.StatusCode;
            StatusDescription = response.StatusDescription;
            // The response stream is read here, so the caller must close the HttpWebResponse only
            // after this constructor returns.
            Message = new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        /// <summary>
        /// This is used when no reply arrived; StatusCode then stays 0.
        /// </summary>
        public Response() { }

        public HttpStatusCode StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string Message { get; set; }


        public bool Success
        {
            get
            {
                // Only 200, 201 and 202 count as success, so the empty Response used for a missing
                // reply reports false.
                return StatusCode == HttpStatusCode.OK
                || StatusCode == HttpStatusCode.Accepted
                || StatusCode == HttpStatusCode.Created;
            }
        }
    }
}
