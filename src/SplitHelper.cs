/*
 * Splits a string on a separator that may be several characters long, and collapses runs of
 * whitespace into commas.
 */
using System;
using System.Text.RegularExpressions;

namespace EllaLix
{
    internal class SplitHelper
    {
        /// <summary>
        /// Splits on every occurrence of strSplit and keeps empty pieces: "a,,b" split on "," gives
        /// ["a", "", "b"], and a string without the separator gives a one-element array. Each
        /// recursive step copies the pieces found so far into an array one element longer.
        /// </summary>
        public static string[] StringSplit(string strSource, string strSplit)
        {
            string[] pieces = new string[1];
            int separatorIndex = strSource.IndexOf(strSplit, 0);
            if (separatorIndex < 0)
            {
                pieces[0] = strSource;
                return pieces;
            }
            pieces[0] = strSource.Substring(0, separatorIndex);
            return SplitHelper.StringSplit(strSource.Substring(separatorIndex + strSplit.Length), strSplit, pieces);
        }

        private static string[] StringSplit(string strSource, string strSplit, string[] attachArray)
        {
            string[] pieces = new string[attachArray.Length + 1];
            attachArray.CopyTo(pieces, 0);
            int separatorIndex = strSource.IndexOf(strSplit, 0);
            if (separatorIndex < 0)
            {
                pieces[attachArray.Length] = strSource;
                return pieces;
            }
            pieces[attachArray.Length] = strSource.Substring(0, separatorIndex);
            return SplitHelper.StringSplit(strSource.Substring(separatorIndex + strSplit.Length), strSplit, pieces);
        }

        public static string GetStrFields(string strWords)
        {
            // Each run of whitespace becomes one comma, so "a  b\tc" gives "a,b,c", and leading
            // whitespace gives a leading comma.
            Regex regex = new Regex("\\s{1,}", RegexOptions.IgnoreCase);
            return regex.Replace(strWords, ",").Trim();
        }
    }
}
