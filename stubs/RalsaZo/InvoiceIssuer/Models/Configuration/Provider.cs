namespace RalsaZo.InvoiceIssuer.Models.Configuration
{
    /// <summary>
    /// The tax authority's web service one XML goes to, as the invoice-issuer API names it next to
    /// the XML it generates: where to post it, in which SOAP operation, which element to sign and
    /// whether the payload travels zipped.
    /// </summary>
    public class Provider
    {
        /// <summary>Authority name, e.g. "SVRS" or "SP".</summary>
        public string Name { get; set; }

        /// <summary>Web service address (https://.../NFeAutorizacao4.asmx).</summary>
        public string Url { get; set; }

        /// <summary>Web service name, also the last part of the WSDL namespace, e.g. "NFeAutorizacao4".</summary>
        public string Service { get; set; }

        /// <summary>SOAP operation, e.g. "nfeAutorizacaoLote"; the SOAP 1.2 action is namespace/operation.</summary>
        public string Method { get; set; }

        /// <summary>Element whose Id is signed (infNFe, infEvento, infInut); empty: nothing to sign.</summary>
        public string SignTag { get; set; }

        /// <summary>True when the service takes the payload as nfeDadosMsgZip (GZip + Base64).</summary>
        public bool Compress { get; set; }

        /// <summary>Layout version of the service, e.g. "4.00".</summary>
        public string Version { get; set; }

        /// <summary>WSDL namespace of the service.</summary>
        public string Namespace => "http://www.portalfiscal.inf.br/nfe/wsdl/" + Service;
    }
}
