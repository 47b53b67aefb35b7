namespace CyraRel.Models
{
    public class PrintItemTickectsResponse : BaseResponse
    {
        public PrintItemTickectsResponse(BaseResponse baseReponse) : this()
        {
            this.success = baseReponse.success;
            this.message = baseReponse.message;
        }

        public PrintItemTickectsResponse() : base()
        {
        }
    }
}
