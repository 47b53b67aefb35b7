// Stand-in: the maker's invoice-issuer API (/v1/InvoiceIssuer), used by the SignAnd* jobs. The desktop asks it
// for the XML of a job, signs it, posts it to the tax authority (Sefaz.cs) and hands the reply back here.
//
//   POST /GenerateXml            {invoiceData, signXml, methodRequest, invoiceControlData}
//                                 methodRequest 1 enviNFe (indSinc 0), 11 enviNFe (indSinc 1), 2 inquiry
//                                 (consReciNFe while a receipt waits, else consSitNFe of invoiceControlData or the
//                                 document's key), 6 cancel event 110111
//   POST /GenerateEventXml       {invoiceData, incident {Description, Sequence}, methodRequest 5}: correction letter
//                                 (CC-e) 110110 with the incident's text and sequence
//   POST /GenerateSkipNumberXml  {invoiceData, methodRequest 4}: inutNFe
//        -> {success, errorMessage, invoiceData, xml (unsigned), provider {Name, Url, Service, Method, SignTag,
//            Compress, Version}}; the web service is SEFAZ_URL (default https://nfe.sefaz.erp.example)
//            + /ws/<Service>.asmx
//   POST /ProcessDesktopResults  {invoiceData, provider, invoiceID, certificate, xmlRequest, xmlResponse, useDesktop,
//                                 methodRequest}: reads the authority's ret* reply into the document
//   POST /ProcessDesktopSkipNumberResults  the same for retInutNFe
//        -> {success, errorMessage, description, invoiceData, invoice {SourceID, InvoiceModel, InstallID, InvoiceID,
//            IsSyncEmission, IsContigency, Issued}, methodRequest}
//
// invoiceData (this API's own format, opaque to the desktop) is the JSON of InvoiceIssuerApi.InvoiceData:
//   {"InstallID":1, "InvoiceID":10, "SourceID":0, "Model":55 (65 NFC-e), "Environment":2 (1 production),
//    "Serie":1, "Number":123, "IssueDate":"2026-12-13T10:00:00-03:00", "NatOp":"VENDA", "PaymentType":"01",
//    "Issuer":    {"Cnpj":"11222333000181", "Name":"...", "Ie":"...", "Crt":1,
//                  "Address":{"Street":"...", "Number":"...", "District":"...", "CityCode":3550308, "City":"...",
//                             "State":"SP", "Zip":"01001000"}},
//    "Recipient": {"Cnpj" or "Cpf":"...", "Name":"...", "Address":{...}},
//    "Items":     [{"Code":"1", "Description":"...", "Ncm":"22030000", "Cfop":"5102", "Unit":"UN",
//                   "Quantity":2, "UnitPrice":5.50}],
//    "CancelJustification":"... (15-255 characters, for the cancel)",
//    "Correction":"... (correction-letter text when the incident carries none)",
//    "SkipNumber":{"Year":26, "Serie":1, "Start":50, "End":52, "Justification":"... (15-255)"},
//   and what this API writes back after each job:
//    "AccessKey", "Receipt" (nRec while an asynchronous batch waits), "Protocol", "Status" (Pending, Authorised,
//    Rejected, Cancelled), "StatusCode", "StatusMessage", "CancelProtocol", "Events" [{Type, Seq, Protocol, Text}],
//    "SkipProtocol", "SignedBy" (short name of the certificate the desktop reported)}
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;

public static class InvoiceIssuerApi
{
    static readonly XNamespace Nfe = "http://www.portalfiscal.inf.br/nfe";
    static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

    const string CondUso = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.";

    static readonly Dictionary<string, int> StateCodes = new()
    {
        ["RO"] = 11, ["AC"] = 12, ["AM"] = 13, ["RR"] = 14, ["PA"] = 15, ["AP"] = 16, ["TO"] = 17, ["MA"] = 21, ["PI"] = 22,
        ["CE"] = 23, ["RN"] = 24, ["PB"] = 25, ["PE"] = 26, ["AL"] = 27, ["SE"] = 28, ["BA"] = 29, ["MG"] = 31, ["ES"] = 32,
        ["RJ"] = 33, ["SP"] = 35, ["PR"] = 41, ["SC"] = 42, ["RS"] = 43, ["MS"] = 50, ["MT"] = 51, ["GO"] = 52, ["DF"] = 53
    };

    public class Address
    {
        public string Street { get; set; }
        public string Number { get; set; }
        public string District { get; set; }
        public int CityCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
    }

    public class Party
    {
        public string Cnpj { get; set; }
        public string Cpf { get; set; }
        public string Name { get; set; }
        public string Ie { get; set; }
        public int Crt { get; set; } = 1;
        public Address Address { get; set; }
    }

    public class Item
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Ncm { get; set; }
        public string Cfop { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
    }

    public class SkipRange
    {
        public int Year { get; set; }
        public int Serie { get; set; }
        public long Start { get; set; }
        public long End { get; set; }
        public string Justification { get; set; }
    }

    public class EventRecord
    {
        public string Type { get; set; }
        public int Seq { get; set; }
        public string Protocol { get; set; }
        public string Text { get; set; }
    }

    public class InvoiceData
    {
        public int InstallID { get; set; }
        public int InvoiceID { get; set; }
        public int SourceID { get; set; }
        public int Model { get; set; } = 55;
        public int Environment { get; set; } = 2;
        public int Serie { get; set; } = 1;
        public long Number { get; set; }
        public DateTimeOffset? IssueDate { get; set; }
        public string NatOp { get; set; } = "VENDA";
        public string PaymentType { get; set; } = "01";
        public Party Issuer { get; set; }
        public Party Recipient { get; set; }
        public List<Item> Items { get; set; } = new();
        public string CancelJustification { get; set; }
        public string Correction { get; set; }
        public SkipRange SkipNumber { get; set; }
        public string AccessKey { get; set; }
        public string Receipt { get; set; }
        public string Protocol { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public string CancelProtocol { get; set; }
        public List<EventRecord> Events { get; set; } = new();
        public string SkipProtocol { get; set; }
        public string SignedBy { get; set; }
    }

    public class GenerateRequest
    {
        public string invoiceData { get; set; }
        public bool signXml { get; set; }
        public int methodRequest { get; set; }
        public string invoiceControlData { get; set; }
        public JsonElement? incident { get; set; }
    }

    public class ProcessRequest
    {
        public string invoiceData { get; set; }
        public int invoiceID { get; set; }
        public string certificate { get; set; }
        public string xmlRequest { get; set; }
        public string xmlResponse { get; set; }
        public bool useDesktop { get; set; }
        public int methodRequest { get; set; }
    }

    class Failure(string message) : Exception(message);

    public static void Map(WebApplication app, string dataFolder)
    {
        var api = app.MapGroup("/v1/InvoiceIssuer");
        api.MapPost("/GenerateXml", (GenerateRequest r) => Generate(r, data => r.methodRequest switch
        {
            1 or 11 => Send(data, r.methodRequest == 11),
            2 => Inquiry(data, r.invoiceControlData),
            6 => Cancel(data),
            _ => throw new Failure($"methodRequest {r.methodRequest} inválido para GenerateXml.")
        }));
        api.MapPost("/GenerateEventXml", (GenerateRequest r) => Generate(r, data => Correction(data, r.incident)));
        api.MapPost("/GenerateSkipNumberXml", (GenerateRequest r) => Generate(r, SkipNumber));
        api.MapPost("/ProcessDesktopResults", (ProcessRequest r) => Process(r, false));
        api.MapPost("/ProcessDesktopSkipNumberResults", (ProcessRequest r) => Process(r, true));
    }

    // ---- Generate*Xml ----

    static IResult Generate(GenerateRequest request, Func<InvoiceData, (XElement xml, string service, string method, string signTag, bool compress)> build)
    {
        try
        {
            var data = Read(request.invoiceData);
            var (xml, service, method, signTag, compress) = build(data);
            string baseUrl = (Environment.GetEnvironmentVariable("SEFAZ_URL") ?? "https://nfe.sefaz.erp.example").TrimEnd('/');
            var provider = new
            {
                Name = "SEFAZ-" + (data.Issuer?.Address?.State ?? "SVRS"),
                Url = $"{baseUrl}/ws/{service}.asmx",
                Service = service,
                Method = method,
                SignTag = signTag,
                Compress = compress,
                Version = xml.Attribute("versao")?.Value
            };
            return Results.Json(new { success = true, invoiceData = Write(data), xml = xml.ToString(SaveOptions.DisableFormatting), provider });
        }
        catch (Exception ex) when (ex is Failure || ex is JsonException)
        {
            return Results.Json(new { success = false, errorMessage = ex.Message, invoiceData = request.invoiceData });
        }
    }

    static (XElement, string, string, string, bool) Send(InvoiceData data, bool sync)
    {
        if (data.Status == "Authorised" || data.Status == "Cancelled")
            throw new Failure($"Documento fiscal já autorizado (protocolo {data.Protocol}).");
        if (data.Issuer?.Cnpj == null || data.Issuer.Address == null)
            throw new Failure("Emitente não informado.");
        if (data.Items == null || data.Items.Count == 0)
            throw new Failure("Documento fiscal sem itens.");
        if (data.Number <= 0)
            throw new Failure("Número do documento fiscal não informado.");

        var issued = data.IssueDate ?? DateTimeOffset.Now;
        data.IssueDate = issued;
        int cUF = StateCode(data.Issuer.Address.State);
        string cNF = ((data.InvoiceID * 7919L + data.Number * 104729L) % 100000000L).ToString("00000000");
        string key43 = $"{cUF:00}{issued:yyMM}{Digits(data.Issuer.Cnpj).PadLeft(14, '0')}{data.Model:00}{data.Serie:000}{data.Number:000000000}1{cNF}";
        int cDV = Sefaz.CheckDigit(key43);
        data.AccessKey = key43 + cDV;
        data.Status = "Pending";
        data.Receipt = null;

        decimal total = 0;
        var det = new List<XElement>();
        int n = 0;
        foreach (var item in data.Items)
        {
            decimal value = Math.Round(item.Quantity * item.UnitPrice, 2);
            total += value;
            det.Add(new XElement(Nfe + "det", new XAttribute("nItem", ++n),
                new XElement(Nfe + "prod",
                    E("cProd", item.Code), E("cEAN", "SEM GTIN"), E("xProd", item.Description), E("NCM", item.Ncm ?? "00000000"),
                    E("CFOP", item.Cfop ?? "5102"), E("uCom", item.Unit ?? "UN"), E("qCom", Dec(item.Quantity, 4)),
                    E("vUnCom", Dec(item.UnitPrice, 10)), E("vProd", Dec(value)), E("cEANTrib", "SEM GTIN"),
                    E("uTrib", item.Unit ?? "UN"), E("qTrib", Dec(item.Quantity, 4)), E("vUnTrib", Dec(item.UnitPrice, 10)), E("indTot", 1)),
                new XElement(Nfe + "imposto",
                    new XElement(Nfe + "ICMS", new XElement(Nfe + "ICMSSN102", E("orig", 0), E("CSOSN", 102))),
                    new XElement(Nfe + "PIS", new XElement(Nfe + "PISNT", E("CST", "07"))),
                    new XElement(Nfe + "COFINS", new XElement(Nfe + "COFINSNT", E("CST", "07"))))));
        }

        var issuer = data.Issuer;
        var recipient = data.Recipient;
        var infNFe = new XElement(Nfe + "infNFe", new XAttribute("versao", "4.00"), new XAttribute("Id", "NFe" + data.AccessKey),
            new XElement(Nfe + "ide",
                E("cUF", cUF), E("cNF", cNF), E("natOp", data.NatOp), E("mod", data.Model), E("serie", data.Serie), E("nNF", data.Number),
                E("dhEmi", issued.ToString("yyyy-MM-ddTHH:mm:sszzz")), E("tpNF", 1), E("idDest", 1), E("cMunFG", issuer.Address.CityCode),
                E("tpImp", data.Model == 65 ? 4 : 1), E("tpEmis", 1), E("cDV", cDV), E("tpAmb", data.Environment), E("finNFe", 1),
                E("indFinal", 1), E("indPres", 1), E("procEmi", 0), E("verProc", "StandIn 1.0")),
            new XElement(Nfe + "emit", E("CNPJ", Digits(issuer.Cnpj)), E("xNome", issuer.Name), AddressOf("enderEmit", issuer.Address),
                E("IE", issuer.Ie ?? "ISENTO"), E("CRT", issuer.Crt)),
            recipient == null ? null : new XElement(Nfe + "dest",
                recipient.Cnpj != null ? E("CNPJ", Digits(recipient.Cnpj)) : E("CPF", Digits(recipient.Cpf)),
                E("xNome", data.Environment == 2 ? "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : recipient.Name),
                recipient.Address == null ? null : AddressOf("enderDest", recipient.Address), E("indIEDest", 9)),
            det,
            new XElement(Nfe + "total", new XElement(Nfe + "ICMSTot",
                E("vBC", "0.00"), E("vICMS", "0.00"), E("vICMSDeson", "0.00"), E("vFCP", "0.00"), E("vBCST", "0.00"), E("vST", "0.00"),
                E("vFCPST", "0.00"), E("vFCPSTRet", "0.00"), E("vProd", Dec(total)), E("vFrete", "0.00"), E("vSeg", "0.00"),
                E("vDesc", "0.00"), E("vII", "0.00"), E("vIPI", "0.00"), E("vIPIDevol", "0.00"), E("vPIS", "0.00"),
                E("vCOFINS", "0.00"), E("vOutro", "0.00"), E("vNF", Dec(total)))),
            new XElement(Nfe + "transp", E("modFrete", 9)),
            new XElement(Nfe + "pag", new XElement(Nfe + "detPag", E("tPag", data.PaymentType ?? "01"), E("vPag", Dec(total)))));

        var enviNFe = new XElement(Nfe + "enviNFe", new XAttribute("versao", "4.00"),
            E("idLote", data.InvoiceID > 0 ? data.InvoiceID : data.Number), E("indSinc", sync ? 1 : 0),
            new XElement(Nfe + "NFe", infNFe));
        return (enviNFe, "NFeAutorizacao4", "nfeAutorizacaoLote", "infNFe", true);
    }

    static (XElement, string, string, string, bool) Inquiry(InvoiceData data, string invoiceControlData)
    {
        if (string.IsNullOrEmpty(invoiceControlData) && !string.IsNullOrEmpty(data.Receipt) && data.Status == "Pending")
            return (new XElement(Nfe + "consReciNFe", new XAttribute("versao", "4.00"), E("tpAmb", data.Environment), E("nRec", data.Receipt)),
                "NFeRetAutorizacao4", "nfeRetAutorizacaoLote", null, false);

        string key = !string.IsNullOrEmpty(invoiceControlData) ? Digits(invoiceControlData) : data.AccessKey;
        if (string.IsNullOrEmpty(key) || key.Length != 44)
            throw new Failure("Chave de acesso do documento fiscal não informada.");
        return (new XElement(Nfe + "consSitNFe", new XAttribute("versao", "4.00"), E("tpAmb", data.Environment), E("xServ", "CONSULTAR"), E("chNFe", key)),
            "NFeConsultaProtocolo4", "nfeConsultaNF", null, false);
    }

    static (XElement, string, string, string, bool) Cancel(InvoiceData data)
    {
        if (data.Status != "Authorised" || string.IsNullOrEmpty(data.Protocol))
            throw new Failure("Somente documento fiscal autorizado pode ser cancelado.");
        string justification = Justification(data.CancelJustification, "cancelamento");
        return Event(data, "110111", 1, new XElement(Nfe + "detEvento", new XAttribute("versao", "1.00"),
            E("descEvento", "Cancelamento"), E("nProt", data.Protocol), E("xJust", justification)));
    }

    static (XElement, string, string, string, bool) Correction(InvoiceData data, JsonElement? incident)
    {
        if (data.Status != "Authorised")
            throw new Failure("Carta de correção exige um documento fiscal autorizado.");
        var (incidentText, incidentSequence) = IncidentOf(incident);
        string text = incidentText ?? data.Correction;
        if (string.IsNullOrWhiteSpace(text) || text.Trim().Length < 15 || text.Trim().Length > 1000)
            throw new Failure("Texto da carta de correção deve ter entre 15 e 1000 caracteres.");
        data.Correction = text.Trim();
        int seq = incidentSequence > 0 ? incidentSequence : data.Events.Count(e => e.Type == "110110") + 1;
        if (seq > 20)
            throw new Failure("Limite de 20 cartas de correção atingido.");
        return Event(data, "110110", seq, new XElement(Nfe + "detEvento", new XAttribute("versao", "1.00"),
            E("descEvento", "Carta de Correcao"), E("xCorrecao", data.Correction), E("xCondUso", CondUso)));
    }

    static (XElement, string, string, string, bool) Event(InvoiceData data, string type, int seq, XElement detEvento)
    {
        string key = data.AccessKey;
        var infEvento = new XElement(Nfe + "infEvento", new XAttribute("Id", $"ID{type}{key}{seq:00}"),
            E("cOrgao", key.Substring(0, 2)), E("tpAmb", data.Environment), E("CNPJ", Digits(data.Issuer.Cnpj)), E("chNFe", key),
            E("dhEvento", DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")), E("tpEvento", type), E("nSeqEvento", seq),
            E("verEvento", "1.00"), detEvento);
        var envEvento = new XElement(Nfe + "envEvento", new XAttribute("versao", "1.00"),
            E("idLote", data.InvoiceID > 0 ? data.InvoiceID : data.Number), new XElement(Nfe + "evento", new XAttribute("versao", "1.00"), infEvento));
        return (envEvento, "NFeRecepcaoEvento4", "nfeRecepcaoEvento", "infEvento", false);
    }

    static (XElement, string, string, string, bool) SkipNumber(InvoiceData data)
    {
        var skip = data.SkipNumber ?? throw new Failure("Faixa de numeração a inutilizar não informada.");
        if (data.Issuer?.Cnpj == null || data.Issuer.Address == null)
            throw new Failure("Emitente não informado.");
        if (skip.Start <= 0 || skip.End < skip.Start)
            throw new Failure("Faixa de numeração inválida.");
        string justification = Justification(skip.Justification, "inutilização");
        int cUF = StateCode(data.Issuer.Address.State);
        int year = skip.Year > 0 ? skip.Year % 100 : DateTime.Now.Year % 100;
        string cnpj = Digits(data.Issuer.Cnpj).PadLeft(14, '0');
        var inut = new XElement(Nfe + "inutNFe", new XAttribute("versao", "4.00"),
            new XElement(Nfe + "infInut", new XAttribute("Id", $"ID{cUF:00}{year:00}{cnpj}{data.Model:00}{skip.Serie:000}{skip.Start:000000000}{skip.End:000000000}"),
                E("tpAmb", data.Environment), E("xServ", "INUTILIZAR"), E("cUF", cUF), E("ano", year.ToString("00")), E("CNPJ", cnpj),
                E("mod", data.Model), E("serie", skip.Serie), E("nNFIni", skip.Start), E("nNFFin", skip.End), E("xJust", justification)));
        return (inut, "NFeInutilizacao4", "nfeInutilizacaoNF", "infInut", false);
    }

    // ---- Process*Results ----

    static IResult Process(ProcessRequest request, bool skipNumber)
    {
        InvoiceData data;
        XmlElement ret;
        try
        {
            data = Read(request.invoiceData);
            var reply = new XmlDocument();
            reply.LoadXml(request.xmlResponse ?? "");
            ret = reply.DocumentElement;
        }
        catch (Exception ex) when (ex is Failure || ex is JsonException || ex is XmlException)
        {
            return Results.Json(new { success = false, errorMessage = ex.Message, description = ex.Message, invoiceData = request.invoiceData, methodRequest = request.methodRequest });
        }

        data.SignedBy = CertificateName(request.certificate) ?? data.SignedBy;
        bool success;
        string description;
        switch (skipNumber ? (ret.LocalName == "retInutNFe" ? ret.LocalName : "") : ret.LocalName)
        {
            case "retEnviNFe":
            case "retConsReciNFe":
                {
                    int cStat = Int(ret, "cStat");
                    var prot = ret.GetElementsByTagName("protNFe", Nfe.NamespaceName).Cast<XmlElement>().FirstOrDefault();
                    if (cStat == 103 || cStat == 105)
                    {
                        data.Receipt = Text(ret, "nRec") ?? data.Receipt;
                        data.Status = "Pending";
                        (success, description) = (true, $"{cStat} - {Text(ret, "xMotivo")}");
                    }
                    else if (cStat == 104 && prot != null)
                        (success, description) = Protocol(data, prot);
                    else
                        (success, description) = (false, $"{cStat} - {Text(ret, "xMotivo")}");
                    break;
                }
            case "retConsSitNFe":
                {
                    int cStat = Int(ret, "cStat");
                    var prot = ret.GetElementsByTagName("protNFe", Nfe.NamespaceName).Cast<XmlElement>().FirstOrDefault();
                    if ((cStat == 100 || cStat == 150) && prot != null)
                        (success, description) = Protocol(data, prot);
                    else if (cStat == 101 || cStat == 151)
                    {
                        if (prot != null) data.Protocol = Text(prot, "nProt");
                        data.Status = "Cancelled";
                        data.CancelProtocol = ret.GetElementsByTagName("retEvento", Nfe.NamespaceName).Cast<XmlElement>()
                            .Where(e => Text(e, "tpEvento") == "110111").Select(e => Text(e, "nProt")).FirstOrDefault() ?? data.CancelProtocol;
                        (success, description) = (true, $"{cStat} - {Text(ret, "xMotivo")}");
                    }
                    else
                        (success, description) = (false, $"{cStat} - {Text(ret, "xMotivo")}");
                    break;
                }
            case "retEnvEvento":
                {
                    var evento = ret.GetElementsByTagName("retEvento", Nfe.NamespaceName).Cast<XmlElement>().FirstOrDefault();
                    int cStat = evento == null ? Int(ret, "cStat") : Int(evento, "cStat");
                    string motivo = evento == null ? Text(ret, "xMotivo") : Text(evento, "xMotivo");
                    success = evento != null && (cStat == 135 || cStat == 136 || cStat == 155);
                    description = $"{cStat} - {motivo}";
                    if (success)
                    {
                        string type = Text(evento, "tpEvento");
                        if (type == "110111")
                        {
                            data.Status = "Cancelled";
                            data.CancelProtocol = Text(evento, "nProt");
                        }
                        else
                            data.Events.Add(new EventRecord { Type = type, Seq = Int(evento, "nSeqEvento"), Protocol = Text(evento, "nProt"), Text = data.Correction });
                    }
                    break;
                }
            case "retInutNFe":
                {
                    int cStat = Int(ret, "cStat");
                    success = cStat == 102;
                    description = $"{cStat} - {Text(ret, "xMotivo")}";
                    if (success)
                        data.SkipProtocol = Text(ret, "nProt");
                    break;
                }
            default:
                string fault = ret.GetElementsByTagName("Text", "http://www.w3.org/2003/05/soap-envelope").Cast<XmlElement>().FirstOrDefault()?.InnerText;
                (success, description) = (false, fault != null ? $"Falha SOAP da SEFAZ: {fault}" : $"Resposta da SEFAZ não reconhecida: {ret.LocalName}.");
                break;
        }

        data.StatusMessage = description;
        if (int.TryParse(description.Split(' ')[0], out int code))
            data.StatusCode = code;
        var invoice = new
        {
            SourceID = data.SourceID,
            InvoiceModel = data.Model == 65 ? 2 : 1,
            InstallID = data.InstallID,
            InvoiceID = data.InvoiceID > 0 ? data.InvoiceID : request.invoiceID,
            Issued = data.Status == "Authorised" || data.Status == "Cancelled"
        };
        return Results.Json(new
        {
            success,
            errorMessage = success ? null : description,
            description,
            invoiceData = Write(data),
            invoice,
            methodRequest = request.methodRequest
        });
    }

    static (bool, string) Protocol(InvoiceData data, XmlElement prot)
    {
        int cStat = Int(prot, "cStat");
        string description = $"{cStat} - {Text(prot, "xMotivo")}";
        if (cStat == 100 || cStat == 150)
        {
            data.Status = "Authorised";
            data.Protocol = Text(prot, "nProt");
            data.Receipt = null;
            return (true, description);
        }
        data.Status = "Rejected";
        data.Receipt = null;
        return (false, description);
    }

    // ---- helpers ----

    static InvoiceData Read(string invoiceData)
    {
        if (string.IsNullOrWhiteSpace(invoiceData))
            throw new Failure("invoiceData não informado.");
        return JsonSerializer.Deserialize<InvoiceData>(invoiceData, Options) ?? throw new Failure("invoiceData inválido.");
    }

    static string Write(InvoiceData data) => JsonSerializer.Serialize(data, Options);

    /// <summary>The correction text (Description) and sequence of the incident the ERP sends with an event.</summary>
    static (string text, int sequence) IncidentOf(JsonElement? incident)
    {
        if (incident == null || incident.Value.ValueKind != JsonValueKind.Object)
            return (null, 0);
        var values = incident.Value.Deserialize<IncidentData>(Options);
        return (values?.Description, values?.Sequence ?? 0);
    }

    class IncidentData
    {
        public string Description { get; set; }
        public int Sequence { get; set; }
    }

    static string CertificateName(string certificate)
    {
        if (string.IsNullOrEmpty(certificate))
            return null;
        try
        {
            var info = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(certificate)));
            return (string)info?["ShortName"];
        }
        catch (Exception ex) when (ex is FormatException || ex is JsonException || ex is InvalidOperationException)
        {
            return null;
        }
    }

    static string Justification(string text, string what)
    {
        text = text?.Trim();
        if (string.IsNullOrEmpty(text) || text.Length < 15 || text.Length > 255)
            throw new Failure($"Justificativa de {what} deve ter entre 15 e 255 caracteres.");
        return text;
    }

    static int StateCode(string uf)
    {
        if (uf == null || !StateCodes.TryGetValue(uf.ToUpperInvariant(), out int code))
            throw new Failure($"UF do emitente inválida: {uf}.");
        return code;
    }

    static XElement AddressOf(string name, Address a) => new XElement(Nfe + name,
        E("xLgr", a.Street), E("nro", a.Number ?? "S/N"), E("xBairro", a.District), E("cMun", a.CityCode), E("xMun", a.City),
        E("UF", a.State), E("CEP", Digits(a.Zip)), E("cPais", 1058), E("xPais", "BRASIL"));

    static XElement E(string name, object value) => value == null ? null : new XElement(Nfe + name, value);

    static string Dec(decimal value, int places = 2) => value.ToString("F" + places, CultureInfo.InvariantCulture);

    static string Digits(string text) => text == null ? null : new string(text.Where(char.IsDigit).ToArray());

    static string Text(XmlElement scope, string name) =>
        scope.GetElementsByTagName(name, Nfe.NamespaceName).Cast<XmlElement>().FirstOrDefault()?.InnerText;

    static int Int(XmlElement scope, string name) => int.TryParse(Text(scope, name), out int value) ? value : 0;
}
