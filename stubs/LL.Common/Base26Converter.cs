// Stands in for the maker's LL.Common library (not served by any registry): own code written from NorroRa's callers.
namespace LL.Common.Utilities
{
    using System.Text;

    // Writes a whole number in letters, A = 0 ... Z = 25, most significant first.
    public static class Base26Converter
    {
        public static string ToBase26(string number)
        {
            long value = long.Parse(number);
            StringBuilder letters = new StringBuilder();
            do
            {
                letters.Insert(0, (char)('A' + value % 26));
                value /= 26;
            }
            while (value > 0);
            return letters.ToString();
        }

        public static long ToLong(string letters)
        {
            long value = 0;
            foreach (char letter in letters)
            {
                value = value * 26 + (letter - 'A');
            }
            return value;
        }
    }
}
