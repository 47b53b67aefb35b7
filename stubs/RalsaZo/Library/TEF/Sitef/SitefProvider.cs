using System;
using System.Text;
using RalsaZo.Library.Peripherals.Models.TEF.Sitef;
using RalsaZo.Library.TEF.Extensions.Sitef;
using RalsaZo.Library.TEF.Models;

namespace RalsaZo.Library.TEF.Sitef
{
    /// <summary>
    /// Drives the CliSiTef interactive loop: every call runs the loop until the client asks the operator
    /// something (answered by ContinueTransaction) or the function ends.
    /// </summary>
    public class SitefProvider : TEFProvider
    {
        private const int Continue = 10000;
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private readonly ICliSiTef cliSiTef;
        private readonly object sync = new object();
        private TEFConfig config;

        // The transaction in progress (or the last one ended, waiting for confirmation).
        private bool inDialogue;
        private TEFResponse current;
        private string fiscalDocument, fiscalDate, fiscalTime;

        public SitefProvider(ICliSiTef cliSiTef)
        {
            this.cliSiTef = cliSiTef;
        }

        public override TEFResponse SetConfig(TEFConfig config)
        {
            lock (sync)
            {
                int result = cliSiTef.ConfiguraIntSiTefInterativo(config.ServerAddress, config.Store, config.Terminal, 0,
                    string.IsNullOrEmpty(config.PinpadPort) ? string.Empty : "[PortaPinPad=" + config.PinpadPort + "]");

                if (result != 0)
                {
                    this.config = null;
                    return new TEFResponse(false, result.ConfigurationErrorMessage()) { ReturnCode = result };
                }

                this.config = config;
                return new TEFResponse(true, "TEF configurado.");
            }
        }

        public override TEFResponse StartTransaction(TEFRequest request, DateTime date)
        {
            lock (sync)
            {
                return Start(request.Function, request.Amount.ToSitefAmount(), request, date);
            }
        }

        public override TEFResponse GetManagementMenu(TEFRequest request)
        {
            lock (sync)
            {
                return Start(SitefFunction.Management, string.Empty, request, DateTime.Now);
            }
        }

        public override TEFResponse ContinueTransaction(string value)
        {
            lock (sync)
            {
                if (!inDialogue)
                    return new TEFResponse(false, "Nenhuma transação TEF em andamento.");

                return Run(value, value == null ? -1 : 0);
            }
        }

        public override TEFResponse ConfirmTransaction(TEFRequest request, DateTime date)
        {
            return Finish(request, 1, "Transação confirmada.");
        }

        public override TEFResponse CancelTransaction(TEFRequest request, DateTime date)
        {
            return Finish(request, 0, "Transação desfeita.");
        }

        public override TEFResponse GetPendentTransactions(TEFRequest request)
        {
            lock (sync)
            {
                if (inDialogue)
                    return new TEFResponse(false, "Há uma transação TEF em andamento.");

                int count = cliSiTef.ObtemQuantidadeTransacoesPendentes(request.FiscalDate ?? string.Empty, request.FiscalDocument ?? string.Empty);
                if (count < 0)
                    return new TEFResponse(false, count.TransactionErrorMessage()) { ReturnCode = count };

                var response = new TEFResponse(true, count + " transação(ões) pendente(s).");
                if (count == 0)
                    return response;

                // The keys of a confirmed/undone transaction are those of the function in progress, so keep them.
                string doc = fiscalDocument, day = fiscalDate, time = fiscalTime;
                int result = cliSiTef.IniciaFuncaoSiTefInterativo(SitefFunction.PendentList, string.Empty, request.FiscalDocument ?? string.Empty, request.FiscalDate ?? string.Empty, string.Empty, request.Operator ?? string.Empty, string.Empty);
                if (result != Continue)
                    return new TEFResponse(false, result.TransactionErrorMessage()) { ReturnCode = result };

                current = response;
                inDialogue = true;
                var listed = Run(null, 0);
                fiscalDocument = doc; fiscalDate = day; fiscalTime = time;
                listed.Message = response.Message;
                return listed;
            }
        }

        private TEFResponse Start(int function, string amount, TEFRequest request, DateTime date)
        {
            if (config == null)
                return new TEFResponse(false, "TEF não configurado. Envie a configuração do SiTef antes da transação.");

            if (inDialogue)
                return new TEFResponse(false, "Já existe uma transação TEF em andamento.");

            fiscalDocument = string.IsNullOrEmpty(request.FiscalDocument) ? date.ToString("HHmmss") : request.FiscalDocument;
            fiscalDate = date.ToString("yyyyMMdd");
            fiscalTime = date.ToString("HHmmss");

            int result = cliSiTef.IniciaFuncaoSiTefInterativo(function, amount, fiscalDocument, fiscalDate, fiscalTime, request.Operator ?? string.Empty, string.Empty);
            if (result != Continue)
                return new TEFResponse(false, result.TransactionErrorMessage()) { ReturnCode = result };

            current = new TEFResponse();
            inDialogue = true;
            return Run(null, 0);
        }

        /// <summary>Runs ContinuaFuncaoSiTefInterativo until it asks something or ends.</summary>
        private TEFResponse Run(string answer, int continueFlag)
        {
            var response = current;
            response.WaitingInput = false;
            response.Command = 0;
            response.FieldType = 0;
            response.MinLength = response.MaxLength = 0;
            response.Question = null;
            response.Options.Clear();

            while (true)
            {
                int command = 0;
                long fieldType = 0;
                short min = 0, max = 0;
                byte[] buffer = new byte[20000];

                if (answer != null)
                    Latin1.GetBytes(answer, 0, Math.Min(answer.Length, buffer.Length - 1), buffer, 0);
                answer = null;

                int result = cliSiTef.ContinuaFuncaoSiTefInterativo(ref command, ref fieldType, ref min, ref max, buffer, buffer.Length, continueFlag);
                continueFlag = 0;

                if (result != Continue)
                {
                    inDialogue = false;
                    response.Finished = true;
                    response.ReturnCode = result;
                    response.Success = result == 0;
                    response.FiscalDocument = fiscalDocument;
                    response.FiscalDate = fiscalDate;
                    response.FiscalTime = fiscalTime;
                    if (!response.Success)
                        response.Message = string.IsNullOrEmpty(response.Message) ? result.TransactionErrorMessage() : response.Message;
                    return response;
                }

                int end = Array.IndexOf(buffer, (byte)0);
                string text = Latin1.GetString(buffer, 0, end < 0 ? buffer.Length : end);

                switch (command)
                {
                    case SitefCommand.StoreField:
                        Store(response, fieldType, text);
                        break;
                    case SitefCommand.ShowOperator:
                    case SitefCommand.ShowCustomer:
                    case SitefCommand.ShowBoth:
                        response.Message = text;
                        break;
                    case SitefCommand.MenuTitle:
                        response.Title = text;
                        break;
                    case SitefCommand.ClearOperator:
                    case SitefCommand.ClearCustomer:
                    case SitefCommand.ClearBoth:
                        response.Message = null;
                        break;
                    case SitefCommand.ClearTitle:
                        response.Title = null;
                        break;
                    default:
                        if (command.IsInputCommand())
                        {
                            response.Success = true;
                            response.WaitingInput = true;
                            response.Command = command;
                            response.FieldType = fieldType;
                            response.MinLength = min;
                            response.MaxLength = max;
                            if (command == SitefCommand.Menu)
                                ParseMenu(response, text);
                            else
                                response.Question = text;
                            return response;
                        }
                        break;
                }
            }
        }

        private static void Store(TEFResponse response, long fieldType, string text)
        {
            switch (fieldType)
            {
                case SitefFieldType.CustomerReceipt: response.CustomerReceipt = text; break;
                case SitefFieldType.MerchantReceipt: response.MerchantReceipt = text; break;
                case SitefFieldType.Nsu: 
                    if (response.PendentTransactions.Count > 0 && response.PendentTransactions[response.PendentTransactions.Count - 1].Nsu == null)
                        response.PendentTransactions[response.PendentTransactions.Count - 1].Nsu = text;
                    else
                        response.Nsu = text;
                    break;
                case SitefFieldType.AuthorizationCode: response.AuthorizationCode = text; break;
                case SitefFieldType.PendentFiscalDocument: response.PendentTransactions.Add(new TEFPendentTransaction { FiscalDocument = text }); break;
                case SitefFieldType.PendentFiscalDate: Last(response).FiscalDate = text; break;
                case SitefFieldType.PendentFiscalTime: Last(response).FiscalTime = text; break;
                case SitefFieldType.PendentAmount: Last(response).Amount = text; break;
            }
        }

        private static TEFPendentTransaction Last(TEFResponse response)
        {
            if (response.PendentTransactions.Count == 0)
                response.PendentTransactions.Add(new TEFPendentTransaction());
            return response.PendentTransactions[response.PendentTransactions.Count - 1];
        }

        /// <summary>A menu comes as "1:Texto;2:Texto;".</summary>
        private static void ParseMenu(TEFResponse response, string text)
        {
            foreach (string item in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = item.IndexOf(':');
                response.Options.Add(colon < 0
                    ? new TEFMenuOption { Code = item, Description = item }
                    : new TEFMenuOption { Code = item.Substring(0, colon), Description = item.Substring(colon + 1) });
            }
        }

        private TEFResponse Finish(TEFRequest request, short confirm, string message)
        {
            lock (sync)
            {
                if (inDialogue)
                    return new TEFResponse(false, "A transação TEF ainda está em andamento.");

                // SiTef finalises with the fiscal document, date and time of the start of the transaction:
                // those of the request (a transaction of an earlier session) or the last one started here.
                string doc = string.IsNullOrEmpty(request?.FiscalDocument) ? fiscalDocument : request.FiscalDocument;
                string day = string.IsNullOrEmpty(request?.FiscalDate) ? fiscalDate : request.FiscalDate;
                string time = string.IsNullOrEmpty(request?.FiscalTime) ? fiscalTime : request.FiscalTime;

                if (string.IsNullOrEmpty(doc) || cliSiTef.ObtemQuantidadeTransacoesPendentes(day, doc) <= 0)
                    return new TEFResponse(false, "Não há transação TEF pendente para o documento " + doc + ".");

                cliSiTef.FinalizaFuncaoSiTefInterativo(confirm, doc, day, time, string.Empty);

                return new TEFResponse(true, message) { FiscalDocument = doc, FiscalDate = day, FiscalTime = time, Finished = true };
            }
        }
    }
}
