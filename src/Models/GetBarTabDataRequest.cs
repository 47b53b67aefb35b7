/*
 * Bar tab data request; it adds nothing to the base request fields.
 */
namespace CyraRel.Models
{
    public class GetBarTabDataRequest : BaseRequest
    {
    }
}
