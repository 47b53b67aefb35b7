using System.Text;

namespace RalsaZo.Library.Security
{
    /// <summary>
    /// RC4 as the ERP uses it for stored logins: the key is the installation id in decimal text,
    /// the text is UTF-8, and the result is upper-case hex.
    /// </summary>
    public static class RC4Helper
    {
        public static string Encrypt(int key, string text)
        {
            return Encrypt(key.ToString(), text);
        }

        public static string Encrypt(string key, string text)
        {
            byte[] data = Transform(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(text ?? string.Empty));
            var sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        private static byte[] Transform(byte[] key, byte[] data)
        {
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
                s[i] = (byte)i;

            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }

            byte[] result = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
            }

            return result;
        }
    }
}
