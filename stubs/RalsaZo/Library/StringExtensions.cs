namespace RalsaZo.Library
{
    public static class StringExtensions
    {
        public static string ToBase64(this string value)
        {
            return Parser.ToBase64(value);
        }
    }
}
