using System;
using System.Collections.Generic;

namespace NorroRa.Models
{
    /// <summary>
    /// Compares strings the way people read them: runs of digits compare by their value
    /// ("Task 2" before "Task 10"), the text between them case-insensitively.
    /// Null comes first. Strings equal by these rules are ordered ordinally, so the order is total.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            int indexX = 0;
            int indexY = 0;
            while (indexX < x.Length && indexY < y.Length)
            {
                int endX = GetRunEnd(x, indexX);
                int endY = GetRunEnd(y, indexY);

                int result;
                if (IsDigit(x[indexX]) && IsDigit(y[indexY]))
                {
                    result = CompareNumbers(x, indexX, endX, y, indexY, endY);
                }
                else
                {
                    result = string.Compare(
                        x.Substring(indexX, endX - indexX),
                        y.Substring(indexY, endY - indexY),
                        StringComparison.CurrentCultureIgnoreCase);
                }

                if (result != 0)
                {
                    return Math.Sign(result);
                }

                indexX = endX;
                indexY = endY;
            }

            // The string with parts left over comes after the one that ended.
            bool xHasMore = indexX < x.Length;
            bool yHasMore = indexY < y.Length;
            if (xHasMore != yHasMore)
            {
                return xHasMore ? 1 : -1;
            }

            return Math.Sign(string.CompareOrdinal(x, y));
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// Returns the index after the run (all digits, or all non-digits) that starts at start.
        /// </summary>
        private static int GetRunEnd(string s, int start)
        {
            bool digits = IsDigit(s[start]);
            int end = start + 1;
            while (end < s.Length && IsDigit(s[end]) == digits)
            {
                end++;
            }
            return end;
        }

        /// <summary>
        /// Compares two runs of digits by value, whatever their length (leading zeros are ignored).
        /// </summary>
        private static int CompareNumbers(string x, int startX, int endX, string y, int startY, int endY)
        {
            while (startX < endX - 1 && x[startX] == '0')
            {
                startX++;
            }
            while (startY < endY - 1 && y[startY] == '0')
            {
                startY++;
            }

            int lengthX = endX - startX;
            int lengthY = endY - startY;
            if (lengthX != lengthY)
            {
                return lengthX < lengthY ? -1 : 1;
            }

            return string.CompareOrdinal(x, startX, y, startY, lengthX);
        }
    }
}
