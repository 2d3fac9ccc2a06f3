// Stands in for the maker's SELDAZO.Common library (not served by any registry): own code written from NorroRa's callers.
namespace SELDAZO.Common.Utilities
{
    using System.Security.Cryptography;
    using System.Text;

    public static class CheckSum
    {
        public static string GetCheckSum5(string text, string salt)
        {
            return GetCheckSum(text, salt, 5);
        }

        public static string GetCheckSum2(string text, string salt)
        {
            return GetCheckSum(text, salt, 2);
        }

        // The first letters of the SHA-256 hash of the salted text, each byte read as a letter A-Z.
        private static string GetCheckSum(string text, string salt, int length)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(salt + ":" + text));
            StringBuilder letters = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                letters.Append((char)('A' + hash[i] % 26));
            }
            return letters.ToString();
        }
    }
}
