/*
 * Answer to a delivery kitchen-changes print; it adds nothing to BaseResponse.
 */
namespace CyraRel.Models
{
    public class PrintDeliveryConsumptionKitchenChangesResponse : BaseResponse
    {
    }
}
