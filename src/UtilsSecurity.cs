/*
 * Probes which TLS versions the machine can use by requesting small images from HTTPS test
 * endpoints, one per version, and turns each successful probe into a SecurityProtocolType flag.
 */
using RalsaZo.Interoperability.Net;
using System.Net;

namespace CyraRel
{
    public class UtilsSecurity
    {
        // Detectar quais melhores protocolos de segurança são suportados pelo sistema operacional
        // SSL3 e TLS 1.0 não são habilitados por serem inseguros
        private const string TEST_ENDPOINT_SSL3 = "https://www.ssllabs.com:10444/ssl-labs-logo.gif";

        private const string TEST_ENDPOINT_TLS = "https://www.ssllabs.com:10300/1x1-transparent.png";
        private const string TEST_ENDPOINT_TLS11 = "https://www.ssllabs.com:10301/1x1-transparent.png";
        private const string TEST_ENDPOINT_TLS12 = "https://www.ssllabs.com:10302/1x1-transparent.png";
        /// <summary>
        /// Any exception or any status other than 200 counts as unsupported, so a network outage
        /// reports no versions.
        /// </summary>
        private static bool TestEndpoint(string url)
        {
            try
            {
                CURLClient client = new CURLClient();
                var response = client.GetInsecure(url);
                return response.HttpStatusCode == HttpStatusCode.OK;
            }
            catch
            {
                return false;
            }
        }
        public static SecurityProtocolType GetAvailableSecurityProtocols()
        {
            // SystemDefault is zero, so the result is the OR of Tls11 and Tls12 for the probes
            // that succeed, or SystemDefault when neither does.
            SecurityProtocolType spt = SecurityProtocolType.SystemDefault;

            if (TestEndpoint(TEST_ENDPOINT_TLS11)) spt |= SecurityProtocolType.Tls11;
            if (TestEndpoint(TEST_ENDPOINT_TLS12)) spt |= SecurityProtocolType.Tls12;

            return spt;
        }
    }
}
