/*
 * Computes a 16-bit CRC with polynomial 0x1021 and start value 0, shifting each data byte into the
 * register bit by bit and then two zero bytes. One overload returns the sum for the first size
 * bytes of data; the other covers the whole array and returns the sum as two bytes, high byte
 * first.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace EllaLix
{
    class CRC16
    {
        public static ushort ToXmodemCRC16(byte[] data, int size)
        {
            uint index = 0;
            ushort sum = 0;

            for (index = 0; index < size; index++)
            {
                sum = GetCRC16(sum, data[index]);
            }

            // The two zero bytes push the last 16 data bits through the register; without them the
            // sum comes out different.
            sum = GetCRC16(sum, 0);
            sum = GetCRC16(sum, 0);

            return sum;
        }

        /// <summary>
        /// ARM XMODEM CHECKSUM VAL
        /// </summary>
        public static byte[] ToXmodemCRC16(byte[] data)
        {
            uint index = 0;
            ushort sum = 0;

            for (index = 0; index < data.Length; index++)
            {
                sum = GetCRC16(sum, data[index]);
            }

            sum = GetCRC16(sum, 0);
            sum = GetCRC16(sum, 0);

            string sum16 = sum.ToString("X4");
            // X4 always gives four hex digits, so a sum of 0x31C3 becomes "31" and "C3" and then
            // the bytes 0x31 and 0xC3; the empty pieces Regex.Split leaves are dropped.
            ushort[] sumArray = Regex.Split(sum16, @"(?<=\G\w{2})", RegexOptions.IgnorePatternWhitespace)
                                  .Where(a => !string.IsNullOrEmpty(a)).Select(a => Convert.ToUInt16(a, 16)).ToArray();

            byte[] crcBytes = new byte[sumArray.Length];

            for (int j = 0; j < sumArray.Length; j++)
            {
                crcBytes[j] = (byte)sumArray[j];
            }

            return crcBytes;
        }

        private static ushort GetCRC16(ushort crcIn, byte dataByte)
        {
            uint crcOut = crcIn;
            // Bit 0x100 is a marker that reaches 0x10000 after eight shifts and ends the loop,
            // while each shift moves the next data bit, highest first, into 0x100.
            uint byteU32 = (uint)(dataByte | 0x100);

            do
            {
                crcOut <<= 1;
                byteU32 <<= 1;
                if ((byteU32 & 0x100) == 0x100)
                    crcOut++;
                if ((crcOut & 0x10000) == 0x10000)
                    crcOut ^= 0x1021;

            }
            while ((byteU32 & 0x10000) != 0x10000);

            return (ushort)(crcOut);
        }
    }
}
