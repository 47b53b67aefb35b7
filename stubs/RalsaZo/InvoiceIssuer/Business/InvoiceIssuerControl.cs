using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;
using RalsaZo.InvoiceIssuer.Models.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Configuration;
using RalsaZo.InvoiceIssuer.Models.Enumeration.Fiscal;

namespace RalsaZo.InvoiceIssuer.Business
{
    /// <summary>
    /// The tax authorities' NF-e 4.00 web services: which authority serves each state (cUF) and
    /// model, its host in each environment, and the services at https://host/ws/&lt;service&gt;.asmx.
    /// The host of every address can be replaced by the setting "SefazHost" (the configuration
    /// handed in, else the machine's registry value HKLM\SOFTWARE\RalsaZo\InvoiceIssuer\SefazHost),
    /// e.g. to reach a test server.
    /// </summary>
    public class InvoiceIssuerControl
    {
        public const string SEFAZ_HOST_SETTING = "SefazHost";
        public const string SETTINGS_KEY = @"SOFTWARE\RalsaZo\InvoiceIssuer";

        public const string AUTORIZACAO = "NFeAutorizacao4";
        public const string RET_AUTORIZACAO = "NFeRetAutorizacao4";
        public const string CONSULTA_PROTOCOLO = "NFeConsultaProtocolo4";
        public const string RECEPCAO_EVENTO = "NFeRecepcaoEvento4";
        public const string INUTILIZACAO = "NFeInutilizacao4";

        private class Authority
        {
            public string Name;
            public string ProductionHost;
            public string HomologationHost;
            public string QRCodeUrl;
            public string QueryUrl;
        }

        private static readonly Authority SpNFe = new Authority { Name = "SP", ProductionHost = "nfe.fazenda.sp.gov.br", HomologationHost = "homologacao.nfe.fazenda.sp.gov.br" };
        private static readonly Authority SpNFCe = new Authority { Name = "SP", ProductionHost = "nfce.fazenda.sp.gov.br", HomologationHost = "homologacao.nfce.fazenda.sp.gov.br", QRCodeUrl = "https://www.nfce.fazenda.sp.gov.br/NFCeConsultaPublica/Paginas/ConsultaQRCode.aspx", QueryUrl = "https://www.nfce.fazenda.sp.gov.br/NFCeConsultaPublica" };
        private static readonly Authority SvrsNFe = new Authority { Name = "SVRS", ProductionHost = "nfe.svrs.rs.gov.br", HomologationHost = "nfe-homologacao.svrs.rs.gov.br" };
        private static readonly Authority SvrsNFCe = new Authority { Name = "SVRS", ProductionHost = "nfce.svrs.rs.gov.br", HomologationHost = "nfce-homologacao.svrs.rs.gov.br", QRCodeUrl = "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx", QueryUrl = "www.sefaz.rs.gov.br/nfce/consulta" };

        /// <summary>Method (SOAP operation) of each service.</summary>
        private static readonly Dictionary<string, string> Methods = new Dictionary<string, string>
        {
            { AUTORIZACAO, "nfeAutorizacaoLote" },
            { RET_AUTORIZACAO, "nfeRetAutorizacaoLote" },
            { CONSULTA_PROTOCOLO, "nfeConsultaNF" },
            { RECEPCAO_EVENTO, "nfeRecepcaoEvento" },
            { INUTILIZACAO, "nfeInutilizacaoNF" },
        };

        /// <summary>Element each service's XML signs (none for the queries).</summary>
        private static readonly Dictionary<string, string> SignTags = new Dictionary<string, string>
        {
            { AUTORIZACAO, "infNFe" },
            { RECEPCAO_EVENTO, "infEvento" },
            { INUTILIZACAO, "infInut" },
        };

        private readonly IConfiguration configuration;

        public InvoiceIssuerControl(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// The host that replaces the authority's own, or null when none is set.
        /// </summary>
        public string SefazHost
        {
            get
            {
                string host = configuration?[SEFAZ_HOST_SETTING];
                if (string.IsNullOrEmpty(host))
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SETTINGS_KEY))
                        host = key?.GetValue(SEFAZ_HOST_SETTING) as string;
                return string.IsNullOrEmpty(host) ? null : host;
            }
        }

        /// <summary>
        /// The web service of the given state (cUF), model and environment.
        /// </summary>
        public Provider GetProvider(int stateIbgeCode, EnumInvoiceModel invoiceModel, EnumEnvironment environment, string service)
        {
            Authority authority = GetAuthority(stateIbgeCode, invoiceModel);
            string host = SefazHost ?? (environment == EnumEnvironment.Homologation ? authority.HomologationHost : authority.ProductionHost);
            string scheme = host.Contains("://") ? string.Empty : "https://";

            string signTag;
            SignTags.TryGetValue(service, out signTag);

            return new Provider
            {
                Name = authority.Name,
                Url = scheme + host.TrimEnd('/') + "/ws/" + service + ".asmx",
                Service = service,
                Method = Methods[service],
                SignTag = signTag,
                Compress = false,
                Version = "4.00",
            };
        }

        /// <summary>
        /// Address of the NFC-e QR code and of the public query by access key for the state.
        /// </summary>
        public void GetNfceUrls(int stateIbgeCode, out string qrCodeUrl, out string queryUrl)
        {
            Authority authority = GetAuthority(stateIbgeCode, EnumInvoiceModel.NFCe);
            qrCodeUrl = authority.QRCodeUrl;
            queryUrl = authority.QueryUrl;
        }

        private static Authority GetAuthority(int stateIbgeCode, EnumInvoiceModel invoiceModel)
        {
            bool nfce = invoiceModel == EnumInvoiceModel.NFCe;
            // 35 = SP; the states without their own authority use SVRS.
            if (stateIbgeCode == 35) return nfce ? SpNFCe : SpNFe;
            return nfce ? SvrsNFCe : SvrsNFe;
        }
    }
}
