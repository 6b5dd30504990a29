/*
 * Tests a parsed traditional transaction against one configuration. Run first adds one
 * record-count result per record row, counting records of that type whatever the row's level. It
 * then walks the records in order and checks each field row of the record's type whose level the
 * options include, as absent or as present with its subfield count and items. Item gives each item
 * the text and byte size those checks compare.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests
{
    /// <summary>
    /// Checks a traditional transaction against a configuration's rows: records per type, and for each
    /// record each field row (presence, occurrences = subfields, then each item's character type, size, value).
    /// </summary>
    public static class TraditionalChecks
    {
        public static List<TestResult> Run(MrtConfig config, TraditionalTransaction transaction, TestingOptions options)
        {
            // A null options checks LEVEL1 rows only, as a new TestingOptions does.
            options = options ?? new TestingOptions();
            var results = config.RecordRows
                .Select(row => RowChecks.RecordCount(row, transaction.Records.Count(r => r.RecordType == row.RecordType)))
                .ToList();
            for (var index = 0; index < transaction.Records.Count; index++)
            {
                var record = transaction.Records[index];
                // The index passed on is the record's place in the whole transaction, not among
                // records of its type.
                foreach (var row in config.FieldRows.Where(r => r.RecordType == record.RecordType && options.Includes(r.Level)))
                {
                    var field = record.GetField(row.FieldNumber);
                    results.Add(field == null
                        ? RowChecks.Absent(row, index)
                        : RowChecks.Present(row, index, field.SubFields.Count,
                            field.SubFields.SelectMany(s => s.InformationItems).Select(item => Item(row, item))));
                }
            }
            return results;
        }

        /// <summary>A binary (B) item of up to 8 bytes reads as its unsigned big-endian integer.</summary>
        private static CheckedItem Item(MrtFieldRow row, InformationItem item)
        {
            // Size counts bytes: raw data when present, else the UTF-8 bytes of Value, so "é" has
            // size 2.
            var data = item.Data ?? Encoding.UTF8.GetBytes(item.Value ?? "");
            if (row.CharacterType == "B" && data.Length > 0 && data.Length <= 8)
            {
                // Bytes 01 02 give (1 << 8) | 2 = 258 with size 2; more than 8 bytes would not fit
                // a ulong, so they keep Value.
                var value = data.Aggregate(0UL, (sum, b) => (sum << 8) | b);
                return new CheckedItem(value.ToString(), data.Length);
            }
            return new CheckedItem(item.Value ?? "", data.Length);
        }
    }
}
