// Stands in for the maker's LL.Common library (not served by any registry): own code written from NorroRa's callers.
namespace LL.Common.Utilities
{
    public static class CheckSum
    {
        public static string GetCheckSum5(string text, string salt)
        {
            return SELDAZO.Common.Utilities.CheckSum.GetCheckSum5(text, salt);
        }
    }
}
