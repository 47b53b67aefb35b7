namespace CyraRel.Models
{
    public class CheckCouponSentSatRequest : BaseRequest
    {
        /// <summary>The operation ID the coupon was sent for.</summary>
        public string CouponID { get; set; }
    }
}
