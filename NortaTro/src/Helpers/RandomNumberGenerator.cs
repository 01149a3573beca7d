/*
 * Static helper that renders a byte array as lowercase hexadecimal text.
 */
using System.Security.Cryptography;
using System.Text;

namespace NortaTro.Helpers
{
    internal static class RandomNumberGenerator
    {
        public static string CreateUniqueId(int length = 64)
        {
            return "";
        }
        private static string ByteArrayToString(byte[] array)
        {
            var hex = new StringBuilder(array.Length * 2);
            foreach (byte b in array)
            {
                // The x2 format pads each byte to two digits, so 0x0A becomes "0a" and the output
                // is twice the array length.
                hex.AppendFormat("{0:x2}", b);
            }

            return hex.ToString();
        }
    }
}
