// DEVICE STAND-IN: this file stands in for the SAT device (SAT-CF-e fiscal equipment) and its vendor library,
// which cannot be had here. It answers the specification's functions the way the device does: it checks the
// activation code, reads the sale XML, computes the item and coupon totals, numbers the coupon, builds the
// 44-digit access key with its check digit and returns the authorised CF-e XML and the QR code data (06000);
// it cancels only its last coupon (07000) and reports its operational status (10000). Its memory (activation
// code, serial number, taxpayer, last coupon) is a file; a new device is activated with the development kit's
// values (activation code 12345678, CNPJ 11111111111111, IE 111111111111, serial 900000001).
using RalsaZo.InvoiceIssuer.Business;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;

namespace RalsaZo.Library.SAT
{
    public class SatDevice : ISatLibrary
    {
        private static readonly object deviceLock = new object();
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;

        private class Memory
        {
            public string ActivationCode = "12345678";
            public string SerialNumber = "900000001";
            public string Cnpj = "11111111111111";
            public string IE = "111111111111";
            public string UF = "35";
            public int LastNumber;
            public string LastKey;
            public string LastTimeStamp;
            public decimal LastTotal;
            public string LastCustomer = string.Empty;
            public bool LastCancelled = true;
            /// <summary>
            /// No code in this stub sets this field, so the status reports whatever the file holds,
            /// empty on a new device; a real SAT transmits its coupons to SEFAZ and reports when it
            /// last did.
            /// </summary>
            public string LastTransmission = string.Empty;
        }

        private readonly string memoryFile;

        public SatDevice() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SAT", "sat.json"))
        {
        }

        public SatDevice(string memoryFile)
        {
            this.memoryFile = memoryFile;
        }

        public string EnviarDadosVenda(int sessionNumber, string activationCode, string saleData)
        {
            lock (deviceLock)
            {
                var memory = Load();
                if (activationCode != memory.ActivationCode)
                    return Header(sessionNumber, "06001", "1999", "Código de ativação inválido.");

                XElement infCFe;
                try { infCFe = XDocument.Parse(saleData).Root.Element("infCFe"); }
                catch (Exception) { infCFe = null; }
                if (infCFe == null)
                    return Header(sessionNumber, "06098", "1999", "Erro no XML de dados da venda.");

                XElement ide = infCFe.Element("ide"), emit = infCFe.Element("emit");
                if (ide == null || emit == null)
                    return Header(sessionNumber, "06098", "1999", "Grupos ide e emit obrigatórios.");
                if ((string)emit.Element("CNPJ") != memory.Cnpj)
                    return Header(sessionNumber, "06098", "1223", "CNPJ do emitente diferente do CNPJ de ativação do SAT.");
                if (string.IsNullOrEmpty((string)ide.Element("CNPJ")) || string.IsNullOrEmpty((string)ide.Element("signAC")))
                    return Header(sessionNumber, "06098", "1450", "CNPJ da software house ou assinatura do AC não informados.");

                var items = infCFe.Elements("det").ToList();
                if (items.Count == 0)
                    return Header(sessionNumber, "06098", "1999", "Nenhum item na venda.");

                // Item and coupon totals.
                decimal totalProducts = 0, totalDiscount = 0, totalOther = 0, totalItems = 0;
                foreach (var det in items)
                {
                    var prod = det.Element("prod");
                    decimal quantity = Dec(prod, "qCom"), unit = Dec(prod, "vUnCom"), discount = Dec(prod, "vDesc"), other = Dec(prod, "vOutro");
                    decimal vProd = Math.Round(quantity * unit, 2, MidpointRounding.AwayFromZero);
                    if (quantity <= 0 || vProd <= 0)
                        return Header(sessionNumber, "06098", "1999", "Quantidade ou valor inválido no item " + (string)det.Attribute("nItem") + ".");
                    decimal vItem = vProd - discount + other;
                    prod.Add(new XElement("vProd", F(vProd)), new XElement("vItem", F(vItem)));
                    totalProducts += vProd; totalDiscount += discount; totalOther += other; totalItems += vItem;
                }

                var total = infCFe.Element("total") ?? new XElement("total");
                total.Remove();
                decimal subtotalDiscount = Dec(total.Element("DescAcrEntr"), "vDescSubtot"), subtotalIncrease = Dec(total.Element("DescAcrEntr"), "vAcresSubtot");
                decimal totalCfe = totalItems - subtotalDiscount + subtotalIncrease;

                var pgto = infCFe.Element("pgto");
                decimal paid = pgto == null ? 0 : pgto.Elements("MP").Sum(mp => Dec(mp, "vMP"));
                if (paid < totalCfe)
                    return Header(sessionNumber, "06098", "1704", "Valor total dos pagamentos inferior ao total do CF-e.");
                pgto.Add(new XElement("vTroco", F(paid - totalCfe)));

                // Number, key and check digit.
                DateTime now = DateTime.Now;
                int number = memory.LastNumber + 1;
                string cnf = NewCode();
                string key = memory.UF + now.ToString("yyMM") + memory.Cnpj + "59" + memory.SerialNumber + number.ToString("000000") + cnf;
                key += NFeXml.CheckDigit(key);

                string customer = (string)infCFe.Element("dest")?.Element("CNPJ") ?? (string)infCFe.Element("dest")?.Element("CPF") ?? string.Empty;
                string timeStamp = now.ToString("yyyyMMddHHmmss");
                // The QR signature here is a Base64 SHA-256 hash of key, timestamp, total,
                // customer, serial number and activation code, which anyone can recompute; a real
                // SAT signs the QR code data with the private key of its certificate.
                string qrSignature = QrSignature(key, timeStamp, totalCfe, customer, memory);

                ide.AddFirst(new XElement("cUF", memory.UF), new XElement("cNF", cnf), new XElement("mod", "59"), new XElement("nserieSAT", memory.SerialNumber),
                    new XElement("nCFe", number.ToString("000000")), new XElement("dEmi", now.ToString("yyyyMMdd")), new XElement("hEmi", now.ToString("HHmmss")),
                    new XElement("cDV", key.Substring(43)), new XElement("tpAmb", "2"));
                ide.Add(new XElement("assinaturaQRCODE", qrSignature));
                infCFe.SetAttributeValue("Id", "CFe" + key);
                infCFe.SetAttributeValue("versao", (string)infCFe.Attribute("versaoDadosEnt") ?? "0.08");
                infCFe.SetAttributeValue("versaoSB", "010000");
                // ICMS, PIS and COFINS totals are fixed at 0.00 and no per-item tax is computed,
                // while a real SAT computes these taxes from each item's tax group.
                pgto.AddBeforeSelf(new XElement("total",
                    new XElement("ICMSTot", new XElement("vICMS", "0.00"), new XElement("vProd", F(totalProducts)), new XElement("vDesc", F(totalDiscount)),
                        new XElement("vPIS", "0.00"), new XElement("vCOFINS", "0.00"), new XElement("vPISST", "0.00"), new XElement("vCOFINSST", "0.00"), new XElement("vOutro", F(totalOther))),
                    new XElement("vCFe", F(totalCfe)),
                    total.Elements()));

                memory.LastNumber = number;
                memory.LastKey = key;
                memory.LastTimeStamp = timeStamp;
                memory.LastTotal = totalCfe;
                memory.LastCustomer = customer;
                memory.LastCancelled = false;
                Save(memory);

                // The returned CF-e carries no XML digital signature, while a real SAT signs every
                // CF-e it issues with its certificate.
                return Sale(sessionNumber, "06000", "Emitido com sucesso + conteúdo notas.", infCFe.Document.Root, timeStamp, key, totalCfe, customer, qrSignature);
            }
        }

        public string CancelarUltimaVenda(int sessionNumber, string activationCode, string key, string cancelData)
        {
            lock (deviceLock)
            {
                var memory = Load();
                if (activationCode != memory.ActivationCode)
                    return Header(sessionNumber, "07001", "1999", "Código de ativação inválido.");

                // This stub sets no time limit on cancelling the last coupon, while a real SAT
                // refuses the cancellation once 30 minutes have passed since the coupon was
                // issued.
                if (memory.LastCancelled || key != "CFe" + memory.LastKey)
                    return Header(sessionNumber, "07007", "1412", "O CF-e-SAT informado não é o último emitido por este SAT ou já foi cancelado.");

                XElement infCFe;
                try { infCFe = XDocument.Parse(cancelData).Root.Element("infCFe"); }
                catch (Exception) { infCFe = null; }
                if (infCFe == null || (string)infCFe.Attribute("chCanc") != key)
                    return Header(sessionNumber, "07098", "1999", "Erro no XML de cancelamento: chave do CF-e a cancelar.");
                if (string.IsNullOrEmpty((string)infCFe.Element("ide")?.Element("signAC")))
                    return Header(sessionNumber, "07098", "1450", "Assinatura do AC não informada.");

                DateTime now = DateTime.Now;
                int number = memory.LastNumber + 1;
                string cnf = NewCode();
                string cancelKey = memory.UF + now.ToString("yyMM") + memory.Cnpj + "59" + memory.SerialNumber + number.ToString("000000") + cnf;
                cancelKey += NFeXml.CheckDigit(cancelKey);
                string timeStamp = now.ToString("yyyyMMddHHmmss");
                string qrSignature = QrSignature(cancelKey, timeStamp, memory.LastTotal, memory.LastCustomer, memory);

                var ide = infCFe.Element("ide");
                ide.AddFirst(new XElement("cUF", memory.UF), new XElement("cNF", cnf), new XElement("mod", "59"), new XElement("nserieSAT", memory.SerialNumber),
                    new XElement("nCFe", number.ToString("000000")), new XElement("dEmi", now.ToString("yyyyMMdd")), new XElement("hEmi", now.ToString("HHmmss")),
                    new XElement("cDV", cancelKey.Substring(43)));
                ide.Add(new XElement("assinaturaQRCODE", qrSignature));
                infCFe.SetAttributeValue("Id", "CFe" + cancelKey);
                infCFe.SetAttributeValue("versao", "0.08");
                infCFe.Element("total")?.Remove();
                infCFe.Add(new XElement("total", new XElement("vCFe", F(memory.LastTotal))));

                memory.LastNumber = number;
                memory.LastCancelled = true;
                Save(memory);

                return Sale(sessionNumber, "07000", "Cupom cancelado com sucesso + conteúdo CF-e-SAT cancelado.", infCFe.Document.Root, timeStamp, cancelKey, memory.LastTotal, memory.LastCustomer, qrSignature);
            }
        }

        public string ConsultarStatusOperacional(int sessionNumber, string activationCode)
        {
            lock (deviceLock)
            {
                var memory = Load();
                if (activationCode != memory.ActivationCode)
                    return Header(sessionNumber, "10001", "", "Código de ativação inválido.");

                string now = DateTime.Now.ToString("yyyyMMddHHmmss");
                string last = memory.LastNumber == 0 ? new string('0', 44) : memory.LastKey;
                // Network settings, battery, memory, software and layout versions and certificate
                // expiry are fixed text in this stub; a real SAT reports its own values. Only the
                // serial number, last key, last number and last transmission come from the memory
                // file.
                return string.Join("|", sessionNumber.ToString(), "10000", "", "Resposta com Sucesso.", "", "",
                    memory.SerialNumber, "DHCP", "127.0.0.1", "00:00:00:00:00:00", "255.0.0.0", "127.0.0.1", "127.0.0.1", "127.0.0.1", "CONECTADO", "ALTO",
                    "2 GB", "0 MB", now, "01.00.00", "0.08", last, "000001", memory.LastNumber.ToString("000000"), memory.LastTransmission, "20301231",
                    "0");
            }
        }

        private static string Header(int session, string code, string sefazCode, string message)
        {
            return string.Join("|", session.ToString(), code, sefazCode, message, "", "");
        }

        private static string Sale(int session, string code, string message, XElement cfe, string timeStamp, string key, decimal total, string customer, string qrSignature)
        {
            string xml = Convert.ToBase64String(Encoding.UTF8.GetBytes(cfe.ToString(SaveOptions.DisableFormatting)));
            return string.Join("|", session.ToString(), code, "0000", message, "", "", xml, timeStamp, "CFe" + key, F(total), customer, qrSignature);
        }

        private static string QrSignature(string key, string timeStamp, decimal total, string customer, Memory memory)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(key + timeStamp + F(total) + customer + memory.SerialNumber + memory.ActivationCode)));
        }

        private static string NewCode()
        {
            return new Random(Guid.NewGuid().GetHashCode()).Next(0, 999999).ToString("000000");
        }

        private static decimal Dec(XElement parent, string name)
        {
            string value = (string)parent?.Element(name);
            return string.IsNullOrEmpty(value) ? 0m : decimal.Parse(value, NumberStyles.Number, inv);
        }

        private static string F(decimal value) => value.ToString("0.00", inv);

        private Memory Load()
        {
            return File.Exists(memoryFile) ? JsonConvert.DeserializeObject<Memory>(File.ReadAllText(memoryFile)) ?? new Memory() : new Memory();
        }

        private void Save(Memory memory)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(memoryFile));
            File.WriteAllText(memoryFile, JsonConvert.SerializeObject(memory, Formatting.Indented));
        }
    }
}
