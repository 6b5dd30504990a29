using System;
using System.Linq;
using System.Text;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library
{
    /// <summary>
    /// Conversions between bytes and hexadecimal text. White space in the text is ignored.
    /// </summary>
    public static class Hex
    {
        public static uint HexStringLengthInNibbles(string hex)
        {
            return (uint)(hex ?? string.Empty).Count(c => !char.IsWhiteSpace(c));
        }

        public static string ByteArrayToHexString(byte[] data)
        {
            if (data == null) return string.Empty;
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Text of odd length is read as if it had a leading zero; a character that is not a hex
        /// digit throws FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(string hex)
        {
            var digits = new string((hex ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
            if (digits.Length % 2 == 1) digits = "0" + digits;
            var bytes = new byte[digits.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte)(Nibble(digits[2 * i]) << 4 | Nibble(digits[2 * i + 1]));
            }
            return bytes;
        }

        private static int Nibble(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            throw new FormatException($"'{c}' is not a hexadecimal digit.");
        }
    }
}
