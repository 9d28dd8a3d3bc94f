/*
 * Converts between strings or char arrays and byte arrays one element at a time, so each char maps
 * to the byte with the same numeric value and back again.
 */
using System;
using System.Linq;
using System.Text;
namespace WeldaLor
{
    public class TByteConvert
    {
        public static byte[] StringToByte(string msg)
        {
            byte[] buf = new byte[msg.Length];
            // Convert.ToByte throws OverflowException for any char above 255, so only single-byte
            // text converts.
            for (int i = 0; i < msg.Length; i++)
                buf[i] = Convert.ToByte(msg[i]);
            return buf;
        }

        public static byte[] CharsToByte(char[] Buf)
        {
            byte[] _bytes = new byte[Buf.Length];
            for (int i = 0; i < Buf.Length; i++)
                _bytes[i] = Convert.ToByte(Buf[i]);
            return _bytes;
        }

        public static String ByteToString(byte[] Buf)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Buf.Length; i++)
            {
                sb.Append(Convert.ToChar(Buf[i]));
            }
            return sb.ToString();
        }
    }

}
