using System.Security.Cryptography;
using System.Text;

namespace RalsaZo.Utils
{
    /// <summary>
    /// Password hashing as the ERP stores Users.Password: SHA-256 of the lower-case e-mail (the
    /// salt) followed by the password, UTF-8, as lower-case hex.
    /// </summary>
    public static class CryptographyHelper
    {
        public static string GetHashedPassword(string email, string password)
        {
            string salted = (email ?? string.Empty).Trim().ToLowerInvariant() + (password ?? string.Empty);
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(salted));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
