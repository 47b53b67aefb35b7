/*
 * Request for the bill of a bar tab's consumption. It names the user, the client count and the
 * client's name, alias, CPF, CNPJ and email.
 */
namespace CyraRel.Models
{
    public class RequestConsumptionBillRequest : BaseRequest
    {
        public long BarTabNumber { get; set; }
        public long UserID { get; set; }
        public int ClientQuantity { get; set; }
        public string ClientName { get; set; }
        public string ClientCpf { get; set; }
        public string ClientCnpj { get; set; }
        public string ClientEmail { get; set; }
        public string ClientAlias { get; set; }
    }
}
