using System.Linq;

namespace RalsaZo.Library
{
    public static class Text
    {
        public static string GetNumericCharacters(string value)
        {
            return value == null ? null : new string(value.Where(char.IsDigit).ToArray());
        }
    }
}
