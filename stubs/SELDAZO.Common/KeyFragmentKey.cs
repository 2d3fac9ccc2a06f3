// Stands in for the maker's SELDAZO.Common library (not served by any registry): own code written from NorroRa's callers.
namespace SELDAZO.Common
{
    public class KeyFragmentKey
    {
        public int Index { get; private set; }
        public string Phrase { get; private set; }

        public KeyFragmentKey(int index, string phrase)
        {
            Index = index;
            Phrase = phrase;
        }
    }
}
