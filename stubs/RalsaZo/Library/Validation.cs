using System.Linq;
using System.Text.RegularExpressions;

namespace RalsaZo.Library
{
    /// <summary>Brazilian document and e-mail checks.</summary>
    public static class Validation
    {
        public static bool IsCpf(string cpf)
        {
            string digits = Text.GetNumericCharacters(cpf);
            if (digits == null || digits.Length != 11 || digits.Distinct().Count() == 1)
                return false;
            return CheckDigit(digits, 9, 10) == digits[9] - '0' && CheckDigit(digits, 10, 11) == digits[10] - '0';
        }

        public static bool IsCnpj(string cnpj)
        {
            string digits = Text.GetNumericCharacters(cnpj);
            if (digits == null || digits.Length != 14 || digits.Distinct().Count() == 1)
                return false;
            return CnpjDigit(digits, 12) == digits[12] - '0' && CnpjDigit(digits, 13) == digits[13] - '0';
        }

        /// <summary>The CNPJ's digits, left-padded with zeros to 14.</summary>
        public static string NormalizeCnpj(string cnpj)
        {
            string digits = Text.GetNumericCharacters(cnpj);
            return string.IsNullOrEmpty(digits) ? digits : digits.PadLeft(14, '0');
        }

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        private static int CheckDigit(string digits, int length, int firstWeight)
        {
            int sum = 0;
            for (int i = 0; i < length; i++)
                sum += (digits[i] - '0') * (firstWeight - i);
            int rest = sum * 10 % 11;
            return rest == 10 ? 0 : rest;
        }

        private static int CnpjDigit(string digits, int length)
        {
            int[] weights = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int offset = weights.Length - length;
            int sum = 0;
            for (int i = 0; i < length; i++)
                sum += (digits[i] - '0') * weights[offset + i];
            int rest = sum % 11;
            return rest < 2 ? 0 : 11 - rest;
        }
    }
}
