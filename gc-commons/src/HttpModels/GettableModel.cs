/*
 * Base class for models that can be read from a device. A subclass names its URL through PATH and
 * QUERY, and Get fetches that URL as JSON and deserializes it into T.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;

namespace gc_commons.HttpModels
{
    public abstract class GettableModel
    {
        protected abstract string PATH { get; }

        protected abstract string QUERY { get; }

        public T Get<T>(String IPAddress)
        {
            string requestUrl = "http://" + IPAddress + PATH;
            if (QUERY != null)
            {
                requestUrl += QUERY;
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(requestUrl));
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = "GET";
            // No timeout is set and nothing is caught, so an error status or an unreachable host
            // throws WebException to the caller.
            WebResponse response = request.GetResponse();


            String result = new StreamReader(response.GetResponseStream()).ReadToEnd();

            // The body has already been read into result, so closing the response here loses
            // nothing.
            response.Close();

            return JsonConvert.DeserializeObject<T>(result);

        }
    }
}
