// Stand-in: the tax authority's (SEFAZ) NF-e 4.00 web services, SOAP 1.2.
//
//   POST /ws/NFeAutorizacao4.asmx      enviNFe (indSinc 1: protNFe at once; 0: receipt nRec)  -> retEnviNFe
//   POST /ws/NFeRetAutorizacao4.asmx   consReciNFe (nRec)                                      -> retConsReciNFe
//   POST /ws/NFeConsultaProtocolo4.asmx consSitNFe (chNFe)                                     -> retConsSitNFe
//   POST /ws/NFeRecepcaoEvento4.asmx   envEvento 110111 (cancel) / 110110 (correction letter)  -> retEnvEvento
//   POST /ws/NFeInutilizacao4.asmx     inutNFe (number range)                                  -> retInutNFe
//
// The body is <nfeDadosMsg> with the XML, or <nfeDadosMsgZip> with it GZip + Base64. Every signed element
// (infNFe, infEvento, infInut) must carry an enveloped XML-DSig that checks against the certificate in its
// X509Data (298 when missing, 297 when it does not check, 290 when the certificate is out of date or, with
// SEFAZ_TRUSTED_CA, $STUBS_GENERATED/ca.crt or stubs/generated/ca.crt found, not issued by that CA). Answers use the SEFAZ codes:
// 100 authorised, 101 cancelled, 102 numbers voided, 103/104/106 batch, 135 event registered, 204 duplicate,
// 217 not found, 218 already cancelled, 222 protocol differs, 241/256 range used, 253 check digit, 573 duplicate event,
// 580 event needs an authorised NF-e. What it authorised, cancelled and voided is kept in memory.
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Answers SOAP 1.2 posts to /ws/{service}.asmx by unwrapping the message, which is either plain or
/// GZip plus Base64. It chooses a service by name under one lock and wraps the returned element in
/// an nfeResultMsg envelope. Unknown service names give 404, and malformed input gives a SOAP fault
/// with status 500. Each authorisation, event or voiding first checks the enveloped signature of
/// its signed element, then checks the access key and its check digit, duplicates, cancellation and
/// overlapping voided ranges against the shared State. Every protocol and receipt number comes from
/// the one Counter, so handlers must hold Gate. State lives only in memory, and dataFolder is not
/// used.
/// </summary>
public static class Sefaz
{
    static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";
    const string WsdlBase = "http://www.portalfiscal.inf.br/nfe/wsdl/";
    const string VerAplic = "SEFAZ-STANDIN-4.00";

    public class Document
    {
        public string ChNFe { get; set; }
        public string NProt { get; set; }
        public string DigVal { get; set; }
        public string DhRecbto { get; set; }
        public int TpAmb { get; set; }
        public string Cancelled { get; set; }
        public List<string> Events { get; set; } = new();
    }

    public class Voided
    {
        public string Cnpj { get; set; }
        public int Mod { get; set; }
        public int Serie { get; set; }
        public long Start { get; set; }
        public long End { get; set; }
        public string NProt { get; set; }
    }

    public class State
    {
        public long Counter { get; set; }
        public Dictionary<string, Document> Documents { get; set; } = new();
        public Dictionary<string, List<string>> Receipts { get; set; } = new();
        public List<Voided> Voided { get; set; } = new();
    }

    static readonly object Gate = new();
    static State state = new();
    static X509Certificate2 trustedCa;

    public static void Map(WebApplication app, string dataFolder)
    {
        // When no CA file is found, trustedCa stays null and any certificate that is in date and
        // whose signature checks is accepted, unlike SEFAZ, which requires an ICP-Brasil
        // certificate chain.
        trustedCa = LoadTrustedCa();

        app.MapPost("/ws/{service}.asmx", async (string service, HttpRequest request) =>
        {
            string body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
            XElement result;
            try
            {
                var message = ReadMessage(body);
                lock (Gate)
                {
                    result = service switch
                    {
                        "NFeAutorizacao4" => Authorise(message),
                        "NFeRetAutorizacao4" => Receipt(message),
                        "NFeConsultaProtocolo4" => Inquire(message),
                        "NFeRecepcaoEvento4" => Event(message),
                        "NFeInutilizacao4" => Void(message),
                        _ => null
                    };
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is InvalidDataException)
            {
                return Results.Content(Fault(ex.Message), "application/soap+xml; charset=utf-8", Encoding.UTF8, 500);
            }
            if (result == null)
                return Results.NotFound();

            XNamespace soap = "http://www.w3.org/2003/05/soap-envelope";
            var envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
                new XElement(soap + "Body", new XElement((XNamespace)(WsdlBase + service) + "nfeResultMsg", result)));
            return Results.Content("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting), "application/soap+xml; charset=utf-8", Encoding.UTF8);
        });
    }

    // ---- services ----

    static XElement Authorise(XmlDocument message)
    {
        var root = message.DocumentElement;
        string idLote = Text(root, "idLote");
        bool sync = Text(root, "indSinc") == "1";
        // No XSD schema validation is done, unlike SEFAZ, which rejects a batch that fails its
        // schema. Here only a batch with no NFe element gives 225.
        var nfes = root.GetElementsByTagName("NFe", Nfe.NamespaceName).Cast<XmlElement>().ToList();
        if (nfes.Count == 0)
            return Ret("retEnviNFe", "4.00", 2, 225, "Rejeição: Falha no Schema XML do lote de NFe");
        int tpAmb = int.Parse(Text(nfes[0], "tpAmb") ?? "2");
        string cUF = Text(nfes[0], "cUF");
        if (sync && nfes.Count > 1)
            return Ret("retEnviNFe", "4.00", tpAmb, 452, "Rejeição: Solicitada resposta síncrona para Lote com mais de uma NF-e", cUF);

        var protocols = nfes.Select(nfe => Protocol(message, nfe)).ToList();
        var ret = Ret("retEnviNFe", "4.00", tpAmb, sync ? 104 : 103, sync ? "Lote processado" : "Lote recebido com sucesso", cUF);
        ret.Add(new XElement(Nfe + "dhRecbto", Now()));
        if (sync)
            ret.Add(protocols[0]);
        else
        {
            // Unlike SEFAZ, which may answer that a batch is still in processing, this code
            // decides every protocol when the batch is sent and stores them under nRec. The first
            // consReciNFe for that receipt therefore already returns them.
            string nRec = cUF + (++state.Counter).ToString("0000000000000");
            state.Receipts[nRec] = protocols.Select(p => p.ToString(SaveOptions.DisableFormatting)).ToList();
            ret.Add(new XElement(Nfe + "infRec", new XElement(Nfe + "nRec", nRec), new XElement(Nfe + "tMed", 1)));
        }
        return ret;
    }

    /// <summary>protNFe of one NF-e: its signature and key checked, authorised unless already known.</summary>
    static XElement Protocol(XmlDocument message, XmlElement nfe)
    {
        var infNFe = (XmlElement)nfe.GetElementsByTagName("infNFe", Nfe.NamespaceName)[0];
        string chNFe = infNFe?.GetAttribute("Id")?.Replace("NFe", "") ?? "";
        int tpAmb = int.Parse(Text(nfe, "tpAmb") ?? "2");
        var (cStat, xMotivo, digVal) = CheckSignature(message, infNFe);
        string nProt = null;
        if (cStat == 0 && (chNFe.Length != 44 || CheckDigit(chNFe.Substring(0, 43)) != chNFe[43] - '0'))
            (cStat, xMotivo) = (253, "Rejeição: Digito Verificador da chave de acesso composta inválida");
        if (cStat == 0 && state.Documents.TryGetValue(chNFe, out var known))
            (cStat, xMotivo) = (204, $"Rejeição: Duplicidade de NF-e [nProt:{known.NProt}][dhAut:{known.DhRecbto}]");
        if (cStat == 0 && Used(chNFe))
            (cStat, xMotivo) = (206, "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ");
        if (cStat == 0)
        {
            nProt = NewProtocol(chNFe.Substring(0, 2));
            state.Documents[chNFe] = new Document { ChNFe = chNFe, NProt = nProt, DigVal = digVal, DhRecbto = Now(), TpAmb = tpAmb };
            (cStat, xMotivo) = (100, "Autorizado o uso da NF-e");
        }
        return ProtNFe(tpAmb, chNFe, nProt, digVal, cStat, xMotivo);
    }

    static XElement Receipt(XmlDocument message)
    {
        var root = message.DocumentElement;
        int tpAmb = int.Parse(Text(root, "tpAmb") ?? "2");
        string nRec = Text(root, "nRec") ?? "";
        if (!state.Receipts.TryGetValue(nRec, out var protocols))
            return Ret("retConsReciNFe", "4.00", tpAmb, 106, "Lote não localizado", null, new XElement(Nfe + "nRec", nRec));
        var ret = Ret("retConsReciNFe", "4.00", tpAmb, 104, "Lote processado", nRec.Substring(0, 2), new XElement(Nfe + "nRec", nRec));
        ret.Add(new XElement(Nfe + "dhRecbto", Now()));
        foreach (var p in protocols)
            ret.Add(XElement.Parse(p));
        return ret;
    }

    static XElement Inquire(XmlDocument message)
    {
        var root = message.DocumentElement;
        int tpAmb = int.Parse(Text(root, "tpAmb") ?? "2");
        string chNFe = Text(root, "chNFe") ?? "";
        string cUF = chNFe.Length >= 2 ? chNFe.Substring(0, 2) : null;
        if (!state.Documents.TryGetValue(chNFe, out var doc))
            return Ret("retConsSitNFe", "4.00", tpAmb, 217, "Rejeição: NF-e não consta na base de dados da SEFAZ", cUF, new XElement(Nfe + "dhRecbto", Now()), new XElement(Nfe + "chNFe", chNFe));
        var ret = doc.Cancelled != null
            ? Ret("retConsSitNFe", "4.00", tpAmb, 101, "Cancelamento de NF-e homologado", cUF)
            : Ret("retConsSitNFe", "4.00", tpAmb, 100, "Autorizado o uso da NF-e", cUF);
        ret.Add(new XElement(Nfe + "dhRecbto", Now()), new XElement(Nfe + "chNFe", chNFe));
        ret.Add(ProtNFe(doc.TpAmb, chNFe, doc.NProt, doc.DigVal, 100, "Autorizado o uso da NF-e"));
        foreach (var e in doc.Events)
            ret.Add(XElement.Parse(e));
        return ret;
    }

    static XElement Event(XmlDocument message)
    {
        var root = message.DocumentElement;
        var events = root.GetElementsByTagName("evento", Nfe.NamespaceName).Cast<XmlElement>().ToList();
        if (events.Count == 0)
            return Ret("retEnvEvento", "1.00", 2, 215, "Rejeição: Falha no schema XML");
        int tpAmb = int.Parse(Text(events[0], "tpAmb") ?? "2");
        string cOrgao = Text(events[0], "cOrgao");
        var ret = new XElement(Nfe + "retEnvEvento", new XAttribute("versao", "1.00"),
            new XElement(Nfe + "idLote", Text(root, "idLote")), new XElement(Nfe + "tpAmb", tpAmb),
            new XElement(Nfe + "verAplic", VerAplic), new XElement(Nfe + "cOrgao", cOrgao),
            new XElement(Nfe + "cStat", 128), new XElement(Nfe + "xMotivo", "Lote de Evento Processado"));
        foreach (var evento in events)
            ret.Add(RegisterEvent(message, evento));
        return ret;
    }

    static XElement RegisterEvent(XmlDocument message, XmlElement evento)
    {
        var infEvento = (XmlElement)evento.GetElementsByTagName("infEvento", Nfe.NamespaceName)[0];
        int tpAmb = int.Parse(Text(evento, "tpAmb") ?? "2");
        string chNFe = Text(evento, "chNFe") ?? "";
        string tpEvento = Text(evento, "tpEvento") ?? "";
        string nSeq = Text(evento, "nSeqEvento") ?? "1";
        string xEvento = tpEvento == "110111" ? "Cancelamento" : tpEvento == "110110" ? "Carta de Correção" : null;
        var (cStat, xMotivo, _) = CheckSignature(message, infEvento);
        state.Documents.TryGetValue(chNFe, out var doc);
        if (cStat == 0 && xEvento == null)
            (cStat, xMotivo) = (490, "Rejeição: Tipo do evento não suportado");
        else if (cStat == 0 && doc == null)
            (cStat, xMotivo) = (217, "Rejeição: NF-e não consta na base de dados da SEFAZ");
        else if (cStat == 0 && doc.Cancelled != null)
            (cStat, xMotivo) = tpEvento == "110111" ? (218, $"Rejeição: NF-e já está cancelada na base de dados da SEFAZ [nProt:{doc.Cancelled}]") : (580, "Rejeição: O evento exige uma NF-e autorizada");
        else if (cStat == 0 && tpEvento == "110111" && Text(evento, "nProt") != doc.NProt)
            (cStat, xMotivo) = (222, "Rejeição: Protocolo de Autorização de Uso difere do cadastrado");
        else if (cStat == 0 && doc.Events.Any(e => e.Contains($"<tpEvento>{tpEvento}</tpEvento>") && e.Contains($"<nSeqEvento>{nSeq}</nSeqEvento>")))
            (cStat, xMotivo) = (573, "Rejeição: Duplicidade de Evento");

        string nProt = null;
        if (cStat == 0)
        {
            nProt = NewProtocol(chNFe.Substring(0, 2));
            (cStat, xMotivo) = (135, "Evento registrado e vinculado a NF-e");
        }
        var retEvento = new XElement(Nfe + "retEvento", new XAttribute("versao", "1.00"),
            new XElement(Nfe + "infEvento",
                new XElement(Nfe + "tpAmb", tpAmb), new XElement(Nfe + "verAplic", VerAplic),
                new XElement(Nfe + "cOrgao", Text(evento, "cOrgao")), new XElement(Nfe + "cStat", cStat),
                new XElement(Nfe + "xMotivo", xMotivo), new XElement(Nfe + "chNFe", chNFe),
                new XElement(Nfe + "tpEvento", tpEvento), new XElement(Nfe + "xEvento", xEvento),
                new XElement(Nfe + "nSeqEvento", nSeq), new XElement(Nfe + "dhRegEvento", Now()),
                nProt == null ? null : new XElement(Nfe + "nProt", nProt)));
        if (nProt != null)
        {
            if (tpEvento == "110111")
                doc.Cancelled = nProt;
            var proc = new XElement(Nfe + "procEventoNFe", new XAttribute("versao", "1.00"), XElement.Parse(evento.OuterXml), retEvento);
            doc.Events.Add(proc.ToString(SaveOptions.DisableFormatting));
        }
        return retEvento;
    }

    static XElement Void(XmlDocument message)
    {
        var root = message.DocumentElement;
        var infInut = (XmlElement)root.GetElementsByTagName("infInut", Nfe.NamespaceName)[0];
        if (infInut == null)
            return Ret("retInutNFe", "4.00", 2, 215, "Rejeição: Falha no schema XML");
        int tpAmb = int.Parse(Text(infInut, "tpAmb") ?? "2");
        string cUF = Text(infInut, "cUF"), ano = Text(infInut, "ano"), cnpj = Text(infInut, "CNPJ");
        int mod = int.Parse(Text(infInut, "mod") ?? "55"), serie = int.Parse(Text(infInut, "serie") ?? "0");
        long start = long.Parse(Text(infInut, "nNFIni") ?? "0"), end = long.Parse(Text(infInut, "nNFFin") ?? "0");
        var (cStat, xMotivo, _) = CheckSignature(message, infInut);
        if (cStat == 0 && end < start)
            (cStat, xMotivo) = (254, "Rejeição: Número final menor que número inicial");
        if (cStat == 0 && state.Voided.Any(v => v.Cnpj == cnpj && v.Mod == mod && v.Serie == serie && v.Start <= end && start <= v.End))
            (cStat, xMotivo) = (256, "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ");
        if (cStat == 0 && state.Documents.Keys.Any(k => KeyIn(k, cnpj, mod, serie, start, end)))
            (cStat, xMotivo) = (241, "Rejeição: Um número da faixa já foi utilizado");

        string nProt = null;
        if (cStat == 0)
        {
            nProt = NewProtocol(cUF);
            state.Voided.Add(new Voided { Cnpj = cnpj, Mod = mod, Serie = serie, Start = start, End = end, NProt = nProt });
            (cStat, xMotivo) = (102, "Inutilização de número homologado");
        }
        return new XElement(Nfe + "retInutNFe", new XAttribute("versao", "4.00"),
            new XElement(Nfe + "infInut",
                new XElement(Nfe + "tpAmb", tpAmb), new XElement(Nfe + "verAplic", VerAplic),
                new XElement(Nfe + "cStat", cStat), new XElement(Nfe + "xMotivo", xMotivo),
                new XElement(Nfe + "cUF", cUF), new XElement(Nfe + "ano", ano), new XElement(Nfe + "CNPJ", cnpj),
                new XElement(Nfe + "mod", mod), new XElement(Nfe + "serie", serie),
                new XElement(Nfe + "nNFIni", start), new XElement(Nfe + "nNFFin", end),
                new XElement(Nfe + "dhRecbto", Now()), nProt == null ? null : new XElement(Nfe + "nProt", nProt)));
    }

    // ---- signature ----

    /// <summary>(0, null, digest) when the element carries a signature that checks; else the rejection.</summary>
    static (int, string, string) CheckSignature(XmlDocument message, XmlElement signed)
    {
        if (signed == null)
            return (225, "Rejeição: Falha no Schema XML", null);
        var signature = signed.ParentNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
        if (signature == null)
            return (298, "Rejeição: Assinatura difere do padrão do Sistema", null);
        var signedXml = new SignedXml(message);
        signedXml.LoadXml(signature);
        var reference = signedXml.SignedInfo.References.Count == 1 ? (Reference)signedXml.SignedInfo.References[0] : null;
        var certificate = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
        string digest = reference?.DigestValue == null ? null : Convert.ToBase64String(reference.DigestValue);
        if (reference == null || reference.Uri != "#" + signed.GetAttribute("Id") || certificate == null)
            return (298, "Rejeição: Assinatura difere do padrão do Sistema", digest);
        bool valid;
        try { valid = signedXml.CheckSignature(certificate, true); }
        catch (System.Security.Cryptography.CryptographicException) { valid = false; }
        if (!valid)
            return (297, "Rejeição: Assinatura difere do calculado", digest);
        if (DateTime.Now > certificate.NotAfter || DateTime.Now < certificate.NotBefore)
            return (291, "Rejeição: Certificado Assinatura Data Validade", digest);
        if (trustedCa != null && !IssuedBy(certificate, trustedCa))
            return (290, "Rejeição: Certificado Assinatura inválido", digest);
        return (0, null, digest);
    }

    static bool IssuedBy(X509Certificate2 certificate, X509Certificate2 ca)
    {
        using var chain = new X509Chain();
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(ca);
        return chain.Build(certificate);
    }

    static X509Certificate2 LoadTrustedCa()
    {
        string path = Environment.GetEnvironmentVariable("SEFAZ_TRUSTED_CA");
        string generated = Environment.GetEnvironmentVariable("STUBS_GENERATED");
        if (path == null && generated != null && File.Exists(Path.Combine(generated, "ca.crt")))
            path = Path.Combine(generated, "ca.crt");
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); path == null && dir != null; dir = dir.Parent)
        {
            string candidate = Path.Combine(dir.FullName, "stubs", "generated", "ca.crt");
            if (File.Exists(candidate))
                path = candidate;
        }
        return path != null && File.Exists(path) ? X509CertificateLoader.LoadCertificateFromFile(path) : null;
    }

    // ---- helpers ----

    static XmlDocument ReadMessage(string soap)
    {
        var envelope = new XmlDocument { PreserveWhitespace = true };
        envelope.LoadXml(soap);
        var body = envelope.GetElementsByTagName("Body", "http://www.w3.org/2003/05/soap-envelope").Cast<XmlElement>().FirstOrDefault()
            ?? throw new FormatException("SOAP 1.2 Body não encontrado.");
        var data = body.ChildNodes.OfType<XmlElement>().FirstOrDefault() ?? throw new FormatException("nfeDadosMsg não encontrado.");
        var message = new XmlDocument { PreserveWhitespace = true };
        if (data.LocalName == "nfeDadosMsgZip")
        {
            using var zip = new GZipStream(new MemoryStream(Convert.FromBase64String(data.InnerText.Trim())), CompressionMode.Decompress);
            message.LoadXml(new StreamReader(zip, Encoding.UTF8).ReadToEnd());
        }
        else if (data.LocalName == "nfeDadosMsg")
            message.LoadXml(data.ChildNodes.OfType<XmlElement>().FirstOrDefault()?.OuterXml ?? throw new FormatException("nfeDadosMsg vazio."));
        else
            throw new FormatException("Elemento " + data.LocalName + " inesperado.");
        return message;
    }

    static string Fault(string reason)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body><soap:Fault><soap:Code><soap:Value>soap:Sender</soap:Value></soap:Code><soap:Reason><soap:Text xml:lang=\"pt-BR\">"
            + System.Security.SecurityElement.Escape(reason) + "</soap:Text></soap:Reason></soap:Fault></soap:Body></soap:Envelope>";
    }

    static XElement Ret(string name, string versao, int tpAmb, int cStat, string xMotivo, string cUF = null, params object[] more)
    {
        return new XElement(Nfe + name, new XAttribute("versao", versao),
            new XElement(Nfe + "tpAmb", tpAmb), new XElement(Nfe + "verAplic", VerAplic),
            new XElement(Nfe + "cStat", cStat), new XElement(Nfe + "xMotivo", xMotivo),
            cUF == null ? null : new XElement(Nfe + "cUF", cUF), more);
    }

    static XElement ProtNFe(int tpAmb, string chNFe, string nProt, string digVal, int cStat, string xMotivo)
    {
        return new XElement(Nfe + "protNFe", new XAttribute("versao", "4.00"),
            new XElement(Nfe + "infProt",
                new XElement(Nfe + "tpAmb", tpAmb), new XElement(Nfe + "verAplic", VerAplic),
                new XElement(Nfe + "chNFe", chNFe), new XElement(Nfe + "dhRecbto", Now()),
                nProt == null ? null : new XElement(Nfe + "nProt", nProt),
                digVal == null ? null : new XElement(Nfe + "digVal", digVal),
                new XElement(Nfe + "cStat", cStat), new XElement(Nfe + "xMotivo", xMotivo)));
    }

    static string Text(XmlElement scope, string name)
    {
        var node = scope.GetElementsByTagName(name, Nfe.NamespaceName).Cast<XmlElement>().FirstOrDefault()
            ?? scope.GetElementsByTagName(name).Cast<XmlElement>().FirstOrDefault();
        return node?.InnerText;
    }

    static string NewProtocol(string cUF)
    {
        return "1" + (cUF ?? "35").PadLeft(2, '0') + DateTime.Now.ToString("yy") + (++state.Counter).ToString("0000000000");
    }

    static string Now() => DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");

    /// <summary>Access key check digit: modulo 11 with weights 2..9 from the right.</summary>
    public static int CheckDigit(string key43)
    {
        int sum = 0, weight = 2;
        for (int i = key43.Length - 1; i >= 0; i--)
        {
            sum += (key43[i] - '0') * weight;
            weight = weight == 9 ? 2 : weight + 1;
        }
        int rest = sum % 11;
        return rest < 2 ? 0 : 11 - rest;
    }

    static bool KeyIn(string chNFe, string cnpj, int mod, int serie, long start, long end)
    {
        if (chNFe.Length != 44 || chNFe.Substring(6, 14) != cnpj || int.Parse(chNFe.Substring(20, 2)) != mod || int.Parse(chNFe.Substring(22, 3)) != serie)
            return false;
        long number = long.Parse(chNFe.Substring(25, 9));
        return number >= start && number <= end;
    }

    static bool Used(string chNFe)
    {
        long number = long.Parse(chNFe.Substring(25, 9));
        return state.Voided.Any(v => v.Cnpj == chNFe.Substring(6, 14) && v.Mod == int.Parse(chNFe.Substring(20, 2)) && v.Serie == int.Parse(chNFe.Substring(22, 3)) && number >= v.Start && number <= v.End);
    }
}
