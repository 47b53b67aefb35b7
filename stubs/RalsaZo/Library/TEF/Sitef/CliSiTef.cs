// DEVICE STAND-IN: this file stands in for the CliSiTef client library (the SiTef card-terminal client with its
// pinpad and the SiTef server behind it), which cannot be had here. It plays the interactive functions step by
// step: it checks the configuration, asks for the menu choice, the instalments and the card number (Luhn),
// approves or declines from what was entered, numbers the transaction (NSU), builds both receipts and keeps the
// transactions that were not finalised in a file until they are confirmed or undone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using RalsaZo.Library.Peripherals.Models.TEF.Sitef;

namespace RalsaZo.Library.TEF.Sitef
{
    public class CliSiTef : ICliSiTef
    {
        private const int Continue = 10000;
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private class Step
        {
            public int Command;
            public long FieldType;
            public short Min, Max;
            public string Text = string.Empty;
            public int? Result;
        }

        private class Transaction
        {
            public string FiscalDocument, FiscalDate, FiscalTime, Nsu, AuthorizationCode, Amount, Card, Kind, CustomerReceipt, MerchantReceipt;
            public int Instalments;
            public bool Cancellation;
        }

        private class State
        {
            public long LastNsu;
            public List<Transaction> Pendent = new List<Transaction>();
            public List<Transaction> Confirmed = new List<Transaction>();
        }

        private readonly string stateFile;
        private string address, store, terminal;
        private IEnumerator<Step> dialogue;
        private string answer;

        public CliSiTef() : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CliSiTef", "transacoes.json"))
        {
        }

        public CliSiTef(string stateFile)
        {
            this.stateFile = stateFile;
        }

        /// <summary>
        /// Only the text of the arguments is checked. The reserved argument and additionalParams
        /// are ignored, while CliSiTef reads its options from additionalParams.
        /// </summary>
        public int ConfiguraIntSiTefInterativo(string ip, string store, string terminal, short reserved, string additionalParams)
        {
            address = this.store = this.terminal = null;
            if (string.IsNullOrWhiteSpace(ip)) return 1;
            if (string.IsNullOrEmpty(store) || store.Length != 8 || !store.All(char.IsLetterOrDigit)) return 2;
            if (string.IsNullOrEmpty(terminal) || terminal.Length != 8 || !terminal.All(char.IsLetterOrDigit)) return 3;
            address = ip; this.store = store; this.terminal = terminal;
            return 0;
        }

        public int IniciaFuncaoSiTefInterativo(int function, string amount, string fiscalDocument, string fiscalDate, string fiscalTime, string operatorName, string additionalParams)
        {
            if (address == null) return -1;
            var tx = new Transaction { FiscalDocument = fiscalDocument, FiscalDate = fiscalDate, FiscalTime = fiscalTime, Amount = amount };
            switch (function)
            {
                case SitefFunction.Payment:
                case SitefFunction.Debit:
                case SitefFunction.Credit:
                    dialogue = Sale(function, tx).GetEnumerator(); break;
                case SitefFunction.Management:
                    dialogue = Management(tx).GetEnumerator(); break;
                case SitefFunction.PendentList:
                    dialogue = PendentList(fiscalDate, fiscalDocument).GetEnumerator(); break;
                default:
                    return -3;
            }
            answer = null;
            return Continue;
        }

        public int ContinuaFuncaoSiTefInterativo(ref int command, ref long fieldType, ref short minLength, ref short maxLength, byte[] buffer, int bufferSize, int continueFlag)
        {
            if (dialogue == null) return -1;
            if (continueFlag == -1) { dialogue = null; return -2; }

            int end = Array.IndexOf(buffer, (byte)0);
            answer = Latin1.GetString(buffer, 0, end < 0 ? Math.Min(bufferSize, buffer.Length) : end);

            if (!dialogue.MoveNext()) { dialogue = null; return -3; }
            var step = dialogue.Current;
            if (step.Result.HasValue) { dialogue = null; return step.Result.Value; }

            Array.Clear(buffer, 0, buffer.Length);
            byte[] text = Latin1.GetBytes(step.Text ?? string.Empty);
            Array.Copy(text, buffer, Math.Min(text.Length, Math.Min(bufferSize, buffer.Length) - 1));
            command = step.Command; fieldType = step.FieldType; minLength = step.Min; maxLength = step.Max;
            return Continue;
        }

        public void FinalizaFuncaoSiTefInterativo(short confirm, string fiscalDocument, string fiscalDate, string fiscalTime, string additionalParams)
        {
            var state = Load();
            foreach (var tx in state.Pendent.Where(t => t.FiscalDocument == fiscalDocument && t.FiscalDate == fiscalDate && (string.IsNullOrEmpty(fiscalTime) || t.FiscalTime == fiscalTime)).ToList())
            {
                state.Pendent.Remove(tx);
                if (confirm != 1) continue;
                if (tx.Cancellation) state.Confirmed.RemoveAll(t => t.Nsu == tx.Nsu);
                else state.Confirmed.Add(tx);
            }
            Save(state);
        }

        public int ObtemQuantidadeTransacoesPendentes(string fiscalDate, string fiscalDocument)
        {
            return Pendent(Load(), fiscalDate, fiscalDocument).Count();
        }

        private static IEnumerable<Transaction> Pendent(State state, string fiscalDate, string fiscalDocument)
        {
            return state.Pendent.Where(t => (string.IsNullOrEmpty(fiscalDate) || t.FiscalDate == fiscalDate) && (string.IsNullOrEmpty(fiscalDocument) || t.FiscalDocument == fiscalDocument));
        }

        private static Step Ask(int command, long fieldType, short min, short max, string text) => new Step { Command = command, FieldType = fieldType, Min = min, Max = max, Text = text };
        private static Step Show(string text) => new Step { Command = SitefCommand.ShowBoth, Text = text };
        private static Step Field(long fieldType, string text) => new Step { Command = SitefCommand.StoreField, FieldType = fieldType, Text = text };
        private static Step End(int result) => new Step { Result = result };

        private IEnumerable<Step> Sale(int function, Transaction tx)
        {
            decimal amount;
            if (!decimal.TryParse((tx.Amount ?? string.Empty).Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                yield return Show("VALOR INVALIDO");
                yield return End(-3);
                yield break;
            }

            if (function == SitefFunction.Payment)
            {
                yield return new Step { Command = SitefCommand.MenuTitle, Text = "Selecione a forma de pagamento" };
                yield return Ask(SitefCommand.Menu, 0, 1, 1, "1:Cartao de Credito;2:Cartao de Debito;");
                if (answer == "1") function = SitefFunction.Credit;
                else if (answer == "2") function = SitefFunction.Debit;
                else { yield return Show("OPCAO INVALIDA"); yield return End(-6); yield break; }
            }
            tx.Kind = function == SitefFunction.Credit ? "CREDITO" : "DEBITO";
            tx.Instalments = 1;

            if (function == SitefFunction.Credit)
            {
                yield return Ask(SitefCommand.ReadField, SitefFieldType.Instalments, 1, 2, "Numero de parcelas (1 a 12)");
                int instalments;
                if (!int.TryParse(answer, out instalments) || instalments < 1 || instalments > 12)
                {
                    yield return Show("NUMERO DE PARCELAS INVALIDO"); yield return End(13); yield break;
                }
                if (instalments > 1 && amount / instalments < 5m)
                {
                    yield return Show("VALOR DA PARCELA INFERIOR AO MINIMO"); yield return End(13); yield break;
                }
                tx.Instalments = instalments;
            }

            // The card number is asked as a typed field and checked only by length and Luhn, so
            // any valid number is approved. CliSiTef reads the card through the pinpad, and
            // approval comes from the SiTef server, not from the entered data.
            yield return Ask(SitefCommand.ReadField, SitefFieldType.CardNumber, 13, 19, "Digite o numero do cartao");
            string card = answer ?? string.Empty;
            if (!Luhn(card))
            {
                yield return Show("CARTAO INVALIDO"); yield return End(14); yield break;
            }
            tx.Card = card.Substring(0, 6) + new string('*', card.Length - 10) + card.Substring(card.Length - 4);

            yield return Show("Aguarde, em processamento...");

            var state = Load();
            // The NSU comes from a local counter in the state file. The authorisation code is the
            // first three bytes of a SHA-1 hash of amount, NSU, date and time. In CliSiTef both
            // come back from the authorising host.
            tx.Nsu = (++state.LastNsu).ToString("000000");
            using (var sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(tx.Amount + "|" + tx.Nsu + "|" + tx.FiscalDate + tx.FiscalTime));
                tx.AuthorizationCode = string.Concat(hash.Take(3).Select(b => b.ToString("X2")));
            }
            tx.CustomerReceipt = Receipt(tx, "VIA CLIENTE");
            tx.MerchantReceipt = Receipt(tx, "VIA ESTABELECIMENTO");
            state.Pendent.Add(tx);
            Save(state);

            yield return Field(SitefFieldType.Nsu, tx.Nsu);
            yield return Field(SitefFieldType.AuthorizationCode, tx.AuthorizationCode);
            yield return Field(SitefFieldType.CustomerReceipt, tx.CustomerReceipt);
            yield return Field(SitefFieldType.MerchantReceipt, tx.MerchantReceipt);
            yield return Show("TRANSACAO APROVADA");
            yield return End(0);
        }

        private IEnumerable<Step> Management(Transaction tx)
        {
            yield return new Step { Command = SitefCommand.MenuTitle, Text = "Menu Administrativo" };
            yield return Ask(SitefCommand.Menu, 0, 1, 1, "1:Teste de comunicacao;2:Reimpressao do ultimo comprovante;3:Cancelamento de transacao;");
            var state = Load();
            switch (answer)
            {
                case "1":
                    yield return Show("TESTE DE COMUNICACAO OK - " + address + " LOJA " + store + " TERMINAL " + terminal);
                    yield return End(0);
                    break;
                case "2":
                    var last = state.Confirmed.LastOrDefault();
                    if (last == null) { yield return Show("NAO HA COMPROVANTE PARA REIMPRIMIR"); yield return End(-3); yield break; }
                    yield return Field(SitefFieldType.CustomerReceipt, last.CustomerReceipt);
                    yield return Field(SitefFieldType.MerchantReceipt, last.MerchantReceipt);
                    yield return End(0);
                    break;
                case "3":
                    yield return Ask(SitefCommand.ReadField, SitefFieldType.CancelNsu, 1, 6, "NSU da transacao a cancelar");
                    string nsu = (answer ?? string.Empty).PadLeft(6, '0');
                    var original = state.Confirmed.FirstOrDefault(t => t.Nsu == nsu);
                    if (original == null) { yield return Show("TRANSACAO NAO ENCONTRADA"); yield return End(20); yield break; }
                    tx.Cancellation = true;
                    tx.Nsu = original.Nsu; tx.Amount = original.Amount; tx.Card = original.Card; tx.Kind = "CANCELAMENTO " + original.Kind; tx.Instalments = original.Instalments;
                    tx.AuthorizationCode = original.AuthorizationCode;
                    tx.CustomerReceipt = Receipt(tx, "VIA CLIENTE");
                    tx.MerchantReceipt = Receipt(tx, "VIA ESTABELECIMENTO");
                    state.Pendent.Add(tx);
                    Save(state);
                    yield return Field(SitefFieldType.Nsu, tx.Nsu);
                    yield return Field(SitefFieldType.CustomerReceipt, tx.CustomerReceipt);
                    yield return Field(SitefFieldType.MerchantReceipt, tx.MerchantReceipt);
                    yield return Show("CANCELAMENTO APROVADO");
                    yield return End(0);
                    break;
                default:
                    yield return Show("OPCAO INVALIDA");
                    yield return End(-6);
                    break;
            }
        }

        private IEnumerable<Step> PendentList(string fiscalDate, string fiscalDocument)
        {
            var list = Pendent(Load(), fiscalDate, fiscalDocument).ToList();
            yield return Field(SitefFieldType.PendentCount, list.Count.ToString());
            foreach (var tx in list)
            {
                yield return Field(SitefFieldType.PendentFiscalDocument, tx.FiscalDocument);
                yield return Field(SitefFieldType.PendentFiscalDate, tx.FiscalDate);
                yield return Field(SitefFieldType.PendentFiscalTime, tx.FiscalTime);
                yield return Field(SitefFieldType.Nsu, tx.Nsu);
                yield return Field(SitefFieldType.PendentAmount, tx.Amount);
            }
            yield return End(0);
        }

        private string Receipt(Transaction tx, string copy)
        {
            var sb = new StringBuilder();
            sb.AppendLine("SITEF - " + copy);
            sb.AppendLine("LOJA " + store + " TERMINAL " + terminal);
            sb.AppendLine(tx.Kind + (tx.Instalments > 1 ? " PARCELADO EM " + tx.Instalments + "X" : " A VISTA"));
            sb.AppendLine("CARTAO " + tx.Card);
            sb.AppendLine("DATA " + tx.FiscalDate.Substring(6, 2) + "/" + tx.FiscalDate.Substring(4, 2) + "/" + tx.FiscalDate.Substring(0, 4) + " " + tx.FiscalTime.Substring(0, 2) + ":" + tx.FiscalTime.Substring(2, 2));
            sb.AppendLine("DOC " + tx.FiscalDocument + " NSU " + tx.Nsu + " AUT " + tx.AuthorizationCode);
            sb.AppendLine("VALOR R$ " + tx.Amount);
            return sb.ToString();
        }

        private static bool Luhn(string number)
        {
            if (number.Length < 13 || number.Length > 19 || !number.All(char.IsDigit)) return false;
            int sum = 0;
            for (int i = 0; i < number.Length; i++)
            {
                int digit = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1) { digit *= 2; if (digit > 9) digit -= 9; }
                sum += digit;
            }
            return sum % 10 == 0;
        }

        private State Load()
        {
            return File.Exists(stateFile) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(stateFile)) ?? new State() : new State();
        }

        private void Save(State state)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(stateFile));
            File.WriteAllText(stateFile, JsonConvert.SerializeObject(state, Formatting.Indented));
        }
    }
}
