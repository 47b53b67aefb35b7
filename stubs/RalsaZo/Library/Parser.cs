using System;
using System.Globalization;
using System.Text;

namespace RalsaZo.Library
{
    /// <summary>Tolerant conversions of stored text: null, empty or invalid text gives the type's empty value.</summary>
    public static partial class Parser
    {
        public static int ToInt32(string value)
        {
            int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result);
            return result;
        }

        public static long ToInt64(string value)
        {
            long.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long result);
            return result;
        }

        public static bool ToBool(string value)
        {
            value = value?.Trim();
            if (string.IsNullOrEmpty(value))
                return false;
            if (bool.TryParse(value, out bool result))
                return result;
            return ToInt64(value) != 0;
        }

        public static DateTime? ToDateTimeNullable(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            string[] formats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK", "yyyy-MM-dd" };
            if (DateTime.TryParseExact(value.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime exact))
                return exact;
            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime result))
                return result;
            return null;
        }

        public static string ToBase64(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty));
        }
    }
}
