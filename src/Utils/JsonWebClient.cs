/*
 * Sends JSON requests with HttpWebRequest and reads the answers as JSON. PostObjReturnObject
 * serializes the body with Json.NET as UTF-8, posts it and deserializes the answer into T.
 * GetReturnString returns the raw body of a GET. Both methods build the request through
 * CreateRequest, which applies UserAgent, the timeout and the JSON Accept header, and both read
 * the answer through Read.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CyraRel.Utils
{
    /// <summary>Posts objects as JSON and reads JSON answers, for the maker's web APIs.</summary>
    public class JsonWebClient
    {
        public string UserAgent { get; set; }
        /// <summary>
        /// The limit in milliseconds for getting the request stream and the response; 100000 (100
        /// seconds) is also HttpWebRequest's default.
        /// </summary>
        public int TimeOutMilliseconds { get; set; } = 100000;

        public T PostObjReturnObject<T>(Uri url, object body)
        {
            HttpWebRequest request = CreateRequest(url, "POST");
            request.ContentType = "application/json; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            using (Stream stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            // Read also returns the body of an error status, so a JSON error body is deserialized
            // into T like a success body and raises no exception here.
            return JsonConvert.DeserializeObject<T>(Read(request));
        }

        public string GetReturnString(Uri url)
        {
            return Read(CreateRequest(url, "GET"));
        }

        private HttpWebRequest CreateRequest(Uri url, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.UserAgent = UserAgent;
            request.Timeout = TimeOutMilliseconds;
            request.Accept = "application/json";
            return request;
        }

        /// <summary>The answer's body; an error status with a body still gives the body.</summary>
        private static string Read(HttpWebRequest request)
        {
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Only error statuses that carry a response get here; timeouts and connection
                // failures have no response and propagate. For example, a 500 with a body returns
                // that text, while an error with an empty body rethrows the original WebException.
                using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                {
                    string body = reader.ReadToEnd();
                    if (string.IsNullOrEmpty(body))
                        throw;
                    return body;
                }
            }
        }
    }
}
