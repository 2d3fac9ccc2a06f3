using System.Collections.Generic;

namespace NorroRa.Models
{
    /// <summary>
    /// Equality of strings regardless of case (both sides compared with ToLower()); two nulls are equal.
    /// </summary>
    public class StringToLowerComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null && y == null;
            }

            return x.ToLower() == y.ToLower();
        }

        public int GetHashCode(string obj)
        {
            if (obj == null)
            {
                return 0;
            }

            return obj.ToLower().GetHashCode();
        }
    }
}
