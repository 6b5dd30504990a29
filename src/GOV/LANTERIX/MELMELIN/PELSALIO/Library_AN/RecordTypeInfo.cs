using System.Collections.Generic;
using System.Linq;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN
{
    /// <summary>
    /// Facts about record types: which are binary, their fixed header items, and the separators.
    /// </summary>
    public class RecordTypeInfo
    {
        internal const byte FS = 0x1C, GS = 0x1D, RS = 0x1E, US = 0x1F;

        private static readonly (string Mnemonic, int Size)[] ImageHeader =
            { ("LEN", 4), ("IDC", 1), ("IMP", 1), ("FGP", 6), ("ISR", 1), ("HLL", 2), ("VLL", 2), ("GCA", 1) };

        /// <summary>Header items of each binary record type, in order; the image data follows them.</summary>
        internal static readonly Dictionary<int, (string Mnemonic, int Size)[]> BinaryHeaders =
            new Dictionary<int, (string, int)[]>
            {
                [3] = ImageHeader,
                [4] = ImageHeader,
                [5] = ImageHeader,
                [6] = ImageHeader,
                [7] = new[] { ("LEN", 4), ("IDC", 1) },
                [8] = new[] { ("LEN", 4), ("IDC", 1), ("SIG", 1), ("SRT", 1), ("ISR", 1), ("HLL", 2), ("VLL", 2) },
            };

        /// <summary>Tagged record types whose x.006, x.007 and x.011 give an image's width, height and compression.</summary>
        internal static readonly int[] TaggedImageTypes = { 10, 13, 14, 15, 17 };

        /// <summary>The binary record types, 3 to 8.</summary>
        public int[] BinaryTypes { get; } = BinaryHeaders.Keys.OrderBy(k => k).ToArray();

        internal static bool IsBinary(int recordType) => BinaryHeaders.ContainsKey(recordType);

        /// <summary>The mnemonic of a binary record's item ("DATA" for 999), null for tagged records.</summary>
        internal static string BinaryMnemonic(int recordType, int fieldNumber)
        {
            if (!BinaryHeaders.TryGetValue(recordType, out var header)) return null;
            if (fieldNumber == 999) return "DATA";
            return fieldNumber >= 1 && fieldNumber <= header.Length ? header[fieldNumber - 1].Mnemonic : null;
        }

        /// <summary>The field number of a binary header item, or 0 when the type lacks it.</summary>
        internal static int BinaryFieldNumber(int recordType, string mnemonic)
        {
            return BinaryHeaders.TryGetValue(recordType, out var header)
                ? System.Array.FindIndex(header, h => h.Mnemonic == mnemonic) + 1
                : 0;
        }
    }
}
