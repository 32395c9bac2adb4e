using System;
using System.Text.RegularExpressions;

namespace EllaLix
{
    internal class SplitHelper
    {
        /// <summary>
        /// Splits on a whole separator string rather than single characters. "a,,b" with "," gives
        /// "a", "", "b"; no match returns one element, and a trailing separator adds an empty last
        /// element.
        /// </summary>
        public static string[] StringSplit(string strSource, string strSplit)
        {
            string[] array = new string[1];
            int num = strSource.IndexOf(strSplit, 0);
            if (num < 0)
            {
                array[0] = strSource;
                return array;
            }
            array[0] = strSource.Substring(0, num);
            return SplitHelper.StringSplit(strSource.Substring(num + strSplit.Length), strSplit, array);
        }

        /// <summary>
        /// Each step copies the array into one a slot longer and recurses, so n pieces cost
        /// quadratic copying and recursion depth n.
        /// </summary>
        private static string[] StringSplit(string strSource, string strSplit, string[] attachArray)
        {
            string[] array = new string[attachArray.Length + 1];
            attachArray.CopyTo(array, 0);
            int num = strSource.IndexOf(strSplit, 0);
            if (num < 0)
            {
                array[attachArray.Length] = strSource;
                return array;
            }
            array[attachArray.Length] = strSource.Substring(0, num);
            return SplitHelper.StringSplit(strSource.Substring(num + strSplit.Length), strSplit, array);
        }

        public static string GetStrFields(string strWords)
        {
            // Every run of whitespace becomes one comma; Trim runs after replacing, so leading or
            // trailing whitespace leaves a comma at that end.
            Regex regex = new Regex("\\s{1,}", RegexOptions.IgnoreCase);
            return regex.Replace(strWords, ",").Trim();
        }
    }
}
