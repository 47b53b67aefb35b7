namespace RalsaZo.Library.Peripherals.Models.Responses
{
    public class BasePeripheralResponse<T>
    {
        public BasePeripheralResponse()
        {
        }

        public BasePeripheralResponse(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        public BasePeripheralResponse(bool success, string message, T data) : this(success, message)
        {
            Data = data;
        }

        public bool Success { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
