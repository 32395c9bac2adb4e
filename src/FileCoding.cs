/*
 * Rewrites a text file as UTF-8 without a byte order mark and tests strings for non-ASCII
 * characters or a limited set of path-like characters.
 */
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace EllaLix
{
    class FileCoding
    {
        public static void Convert_File_Coding2UTF8(string fn)
        {
            Encoding file_en = new UTF8Encoding(true);       // with preamble
            string file_content = string.Empty;

            using (System.IO.StreamReader sr = new System.IO.StreamReader(fn, file_en))
            {
                file_content = sr.ReadToEnd();
            }

            // The file is read whole and the reader closed before the writer truncates it; this
            // encoding writes no mark.
            file_en = new UTF8Encoding(false);

            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fn, false, file_en))
            {
                sw.Write(file_content);
            }
        }

        public static bool HasNonASCIIChars(string str)
        {
            // Each ASCII character is one UTF-8 byte, so any other raises the count, e.g. "é"
            // gives 2 against length 1.
            return (System.Text.Encoding.UTF8.GetByteCount(str) != str.Length);
        }

        public static bool Check_The_Content_Is_In_English(string text)
        {
            Regex regex = new Regex(@"^[\\a-z0-9A-Z :./_-]+$");
            if (regex.Match(text).Success)
                return true;

            return false;
        }
    }
}
