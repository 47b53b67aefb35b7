using System.Collections.Generic;

namespace RalsaZo.Library.TEF.Models
{
    /// <summary>
    /// The card-terminal client a provider drives.
    /// </summary>
    public enum TEFTypeEnum
    {
        SiTef = 1
    }

    public class TEFConfig
    {
        public TEFTypeEnum TefType { get; set; }
        public string ServerAddress { get; set; }
        public string Store { get; set; }
        public string Terminal { get; set; }
        public string PinpadPort { get; set; }
    }

    public class TEFRequest
    {
        public TEFTypeEnum TefType { get; set; }
        /// <summary>The operator's answer to the last question (ContinueTransaction); null aborts the dialogue.</summary>
        public string Value { get; set; }
        public decimal Amount { get; set; }
        /// <summary>SiTef function: 0 asks credit or debit, 2 debit, 3 credit.</summary>
        public int Function { get; set; }
        public string Operator { get; set; }
        /// <summary>Fiscal document, date (yyyyMMdd) and time (HHmmss) of a transaction of an earlier session; empty means the current one.</summary>
        public string FiscalDocument { get; set; }
        public string FiscalDate { get; set; }
        public string FiscalTime { get; set; }
    }

    public class TEFMenuOption
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class TEFPendentTransaction
    {
        public string FiscalDocument { get; set; }
        public string FiscalDate { get; set; }
        public string FiscalTime { get; set; }
        public string Nsu { get; set; }
        public string Amount { get; set; }
    }

    public class TEFResponse
    {
        public TEFResponse()
        {
            Options = new List<TEFMenuOption>();
            PendentTransactions = new List<TEFPendentTransaction>();
        }

        public TEFResponse(bool success, string message) : this()
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>Return code of the client library (10000 while the dialogue goes on, 0 when it ended well).</summary>
        public int ReturnCode { get; set; }

        /// <summary>The dialogue waits for the operator: show Title/Message, ask Question within MinLength..MaxLength (or pick one of Options).</summary>
        public bool WaitingInput { get; set; }
        public bool Finished { get; set; }
        public int Command { get; set; }
        public long FieldType { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string Title { get; set; }
        public string Question { get; set; }
        public List<TEFMenuOption> Options { get; set; }

        public string CustomerReceipt { get; set; }
        public string MerchantReceipt { get; set; }
        public string Nsu { get; set; }
        public string AuthorizationCode { get; set; }
        public string FiscalDocument { get; set; }
        public string FiscalDate { get; set; }
        public string FiscalTime { get; set; }
        public List<TEFPendentTransaction> PendentTransactions { get; set; }
    }
}
