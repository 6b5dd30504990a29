/*
 * Builds the conforming sample transaction byte by byte and parses it for the tests. Tagged
 * assembles each tagged record, and Conforming joins the four records in the order 1.003 lists
 * them. ParseConforming returns a freshly parsed copy, so each test edits its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Tests
{
    /// <summary>
    /// The conforming sample transaction, built in code: Type-1 (with 1.003), Type-2, a binary
    /// Type-4 (8x8 raw, 64 bytes) and a Type-14 (PNG 10x6, 60 bytes of 999).
    /// </summary>
    public static class TestTransactions
    {
        /// <summary>
        /// Unit and record separators, used between the items and subfields of a field value such
        /// as 1.003.
        /// </summary>
        public const string US = "\u001F", RS = "\u001E";

        public static byte[] Conforming()
        {
            // 1.003 gives a count of 3 followed by the record type and IDC of the Type-2, Type-4
            // and Type-14 records.
            var type1 = Tagged(1, null, (2, "0500"), (3, $"1{US}3{RS}2{US}00{RS}4{US}01{RS}14{US}02"), (4, "CRM"),
                (5, "20240101"), (7, "DAI000000"), (8, "ORI000000"), (9, "TCN0001"), (11, "00.00"), (12, "00.00"),
                (14, "20240101000000Z"));
            var type2 = Tagged(2, null, (2, "00"));
            // Binary record: the first four bytes hold the total length 82, the 18 header bytes
            // plus the 64 pixel bytes that follow.
            var type4 = new byte[] { 0, 0, 0, 18 + 64, 1, 0, 1, 255, 255, 255, 255, 255, 0, 0, 8, 0, 8, 0 }
                .Concat(Enumerable.Range(0, 64).Select(i => (byte)(0x80 + i)));
            var type14 = Tagged(14, Enumerable.Range(0, 60).Select(i => (byte)(0x20 + i)).ToArray(), (2, "02"), (3, "0"),
                (4, "ORI000000"), (5, "20240101"), (6, "10"), (7, "6"), (8, "1"), (9, "500"), (10, "500"), (11, "PNG"),
                (12, "8"), (13, "1"));
            return type1.Concat(type2).Concat(type4).Concat(type14).ToArray();
        }

        public static TraditionalTransaction ParseConforming()
        {
            var transaction = new TraditionalTransaction();
            transaction.Parse(Conforming());
            return transaction;
        }

        /// <summary>A tagged record with x.001 set to its length; image, if given, becomes field 999.</summary>
        private static byte[] Tagged(int type, byte[] image, params (int Number, string Value)[] fields)
        {
            // Repeats until 1.001 equals the length it produces, since writing the length can
            // change its own digit count. For Type-2, a length of 0 gives a 17-byte record, 17
            // gives 18, and 18 still gives 18, so that record is returned.
            for (var length = 0; ;)
            {
                var bytes = new List<byte>(Encoding.ASCII.GetBytes($"{type}.001:{length}"));
                foreach (var (number, value) in fields)
                {
                    // 0x1D separates fields, and the 0x1C added after the last field ends the
                    // record.
                    bytes.Add(0x1D);
                    bytes.AddRange(Encoding.ASCII.GetBytes($"{type}.{number:000}:{value}"));
                }
                if (image != null)
                {
                    bytes.Add(0x1D);
                    bytes.AddRange(Encoding.ASCII.GetBytes($"{type}.999:"));
                    bytes.AddRange(image);
                }
                bytes.Add(0x1C);
                if (bytes.Count == length) return bytes.ToArray();
                length = bytes.Count;
            }
        }
    }
}
