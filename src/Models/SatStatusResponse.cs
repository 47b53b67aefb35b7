/*
 * Base response whose ConteudoRetorno carries a SAT operational status object.
 */
using RalsaZo.Library.SAT.Models;

namespace CyraRel.Models
{
    public class SatStatusResponse : BaseResponse
    {
        public SatStatusResponse()
        {
        }

        public SatOperationalStatus ConteudoRetorno { get; set; }
    }
}
