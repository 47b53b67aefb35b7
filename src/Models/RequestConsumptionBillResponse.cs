/*
 * Bill request result that adds only error flags to the base fields, one each for bar tab, user,
 * consumption, CPF, CNPJ and email.
 */
using RalsaZo.Models.Sync;

namespace CyraRel.Models
{
    public class RequestConsumptionBillResponse : BaseResponse
    {
        public bool ErrorInvalidBarTab { get; set; }
        public bool ErrorInvalidUser { get; set; }
        public bool ErrorInvalidConsumption { get; set; }
        public bool ErrorInvalidCpf { get; set; }
        public bool ErrorInvalidCnpj { get; set; }
        public bool ErrorInvalidEmail { get; set; }
    }
}
