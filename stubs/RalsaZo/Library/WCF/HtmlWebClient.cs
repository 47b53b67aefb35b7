using System.IO;
using System.Net;

namespace RalsaZo.Library.WCF
{
    public class HtmlWebClient
    {
        /// <summary>GETs the page; answers the HTTP status, also for an error status.</summary>
        public HttpStatusCode Get(string url, out string html)
        {
            html = string.Empty;
            var request = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    html = reader.ReadToEnd();
                    return response.StatusCode;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                using (var reader = new StreamReader(response.GetResponseStream()))
                    html = reader.ReadToEnd();
                return response.StatusCode;
            }
        }
    }
}
