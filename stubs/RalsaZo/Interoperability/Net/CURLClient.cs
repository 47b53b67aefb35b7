/*
 * GETs through HttpWebRequest and accepts any server certificate; an HTTP error status comes back
 * with the status code but no body.
 */
using System;
using System.Net;

namespace RalsaZo.Interoperability.Net
{
    /// <summary>HTTP client of the maker's libcurl wrapper, here on the framework's HttpWebRequest.</summary>
    public class CURLClient
    {
        public class CURLResponse
        {
            public HttpStatusCode HttpStatusCode { get; set; }
            public string Body { get; set; }
        }

        public static string GetVersion()
        {
            return typeof(HttpWebRequest).Assembly.GetName().Version.ToString();
        }

        /// <summary>GET without checking the server's certificate.</summary>
        public CURLResponse GetInsecure(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    return new CURLResponse { HttpStatusCode = response.StatusCode, Body = reader.ReadToEnd() };
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                return new CURLResponse { HttpStatusCode = response.StatusCode };
            }
        }
    }
}
