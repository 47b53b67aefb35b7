namespace RalsaZo.InvoiceIssuer.Models.Validation
{
    public class ErrorMessage
    {
        public string code { get; set; }
        public string message { get; set; }

        public ErrorMessage() { }

        public ErrorMessage(string code, string message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
