using System;

namespace EllaLix
{
    class ConvertType
    {
        /// <summary>
        /// Byte[] => "FF00 AB89" type Hex String
        /// </summary>
        public static string Bytes2Hex(byte[] bytes)
        {
            // BitConverter joins bytes with dashes, so {0xFF, 0x00} becomes "FF-00" and then "FF
            // 00"; an empty array gives an empty string.
            return BitConverter.ToString(bytes, 0).Replace("-", " ").ToUpper();
        }

        /// <summary>
        /// Hex String => Byte[]
        /// </summary>
        public static byte[] Hex2Bytes(string hexString)
        {
            // Spaces are removed first so "FF00 AB89" parses as four bytes; an odd remaining
            // length leaves the last character past the array and Substring throws.
            hexString = hexString.Replace(" ", "");

            byte[] bytes = new byte[hexString.Length / 2];
            for (int index = 0; index < hexString.Length; index += 2)
                bytes[index / 2] = Convert.ToByte(hexString.Substring(index, 2), 16);

            return bytes;
        }

        /// <summary>
        /// "Arcsin : electron-web.bin" 문자열을 Byte[]로 변환
        /// </summary>
        public static byte[] String2Bytes(string text)
        {
            // Encoding.Default is the system ANSI code page, so the same text can give different
            // bytes on machines with different locale settings.
            return System.Text.Encoding.Default.GetBytes(text);
        }

        /// <summary>
        /// "Arcsin : electron-web.bin" 문자열을 Hex string으로 변환 "FF00 AB89"
        /// </summary>
        public static string String2Hex(string text)
        {
            return Bytes2Hex(System.Text.Encoding.Default.GetBytes(text));
        }

        /// <summary>
        /// "FF00 AB89" => Hex string to pure string
        /// </summary>
        public static string HexToString(string hex)
        {
            // Spaces are removed first, as in Hex2Bytes; two characters per byte, so "41 42" gives
            // two bytes, and a trailing odd character is ignored.
            hex = hex.Replace(" ", "");
            byte[] bytes = new byte[hex.Length / 2];
            string strResult = string.Empty;

            for (int i = 0; i < hex.Length / 2; i++)
            {
                strResult = hex.Substring(i * 2, 2);
                bytes[i] = Convert.ToByte(strResult, 16);
            }

            // Decoded with the ANSI code page, the inverse of String2Bytes.
            return System.Text.Encoding.Default.GetString(bytes);
        }

    }
}
