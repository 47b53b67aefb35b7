using RalsaZo.Interoperability.Net;
using System.Net;

namespace CyraRel
{
    public class UtilsSecurity
    {
        // Detectar quais melhores protocolos de segurança são suportados pelo sistema operacional
        // eu mantive o SSL3 e o TLS na lista pra dar mais chance de outras lojas conseguirem conectar
        private const string TEST_ENDPOINT_SSL3 = "https://www.ssllabs.com:10444/ssl-labs-logo.gif";

        private const string TEST_ENDPOINT_TLS = "https://www.ssllabs.com:10300/1x1-transparent.png";
        private const string TEST_ENDPOINT_TLS11 = "https://www.ssllabs.com:10301/1x1-transparent.png";
        private const string TEST_ENDPOINT_TLS12 = "https://www.ssllabs.com:10302/1x1-transparent.png";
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
            SecurityProtocolType spt = SecurityProtocolType.SystemDefault;

            if (TestEndpoint(TEST_ENDPOINT_SSL3)) spt |= SecurityProtocolType.Ssl3;
            if (TestEndpoint(TEST_ENDPOINT_TLS)) spt |= SecurityProtocolType.Tls;
            if (TestEndpoint(TEST_ENDPOINT_TLS11)) spt |= SecurityProtocolType.Tls11;
            if (TestEndpoint(TEST_ENDPOINT_TLS12)) spt |= SecurityProtocolType.Tls12;

            return spt;
        }
    }
}
