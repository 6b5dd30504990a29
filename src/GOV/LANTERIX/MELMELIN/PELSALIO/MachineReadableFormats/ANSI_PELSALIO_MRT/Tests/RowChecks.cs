/*
 * Turns one MRT row, together with what a transaction holds for it, into a TestResult. RecordCount
 * compares a record count with a record row's limits. Absent and Present judge a field row, and
 * Present gathers every problem with occurrences and with each item's size, character type,
 * allowed values and numeric range into a single message. Callers such as XmlChecks decide per
 * record whether Absent or Present applies and wrap each item as a CheckedItem carrying its byte
 * size. Each result carries the row's "table:line" Id, so reports can name the failing row.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests
{
    /// <summary>One information item as the checks see it: its text and its size in bytes.</summary>
    internal struct CheckedItem
    {
        public CheckedItem(string text, int size)
        {
            Text = text;
            Size = size;
        }

        public string Text { get; }
        public int Size { get; }
    }

    /// <summary>
    /// The row checks shared by the traditional and XML encodings.
    /// </summary>
    internal static class RowChecks
    {
        /// <summary>
        /// The field number is padded to three digits: record type 1, field 7 gives "1.007".
        /// </summary>
        public static string FieldName(MrtFieldRow row) => $"{row.RecordType}.{row.FieldNumber:000}";

        public static TestResult RecordCount(MrtRecordRow row, int count)
        {
            var allowed = $"{row.Min}..{row.Max}";
            // Each null limit is skipped explicitly. With Min 1 and Max null, a count of 0 fails
            // and 5 passes. Record index -1 and an empty field name mark a result that belongs to
            // no single record.
            var ok = (row.Min == null || count >= row.Min) && (row.Max == null || count <= row.Max);
            return new TestResult(ok ? eTestResult.Pass : eTestResult.Error, -1, "", row.Id,
                $"Type-{row.RecordType} records: {count} (allowed {allowed})");
        }

        public static TestResult Absent(MrtFieldRow row, int recordIndex)
        {
            // An absent optional field still yields a Pass result, so it counts as a test in
            // reports.
            return row.Mandatory
                ? new TestResult(eTestResult.Error, recordIndex, FieldName(row), row.Id, $"{Title(row)}: mandatory field absent")
                : new TestResult(eTestResult.Pass, recordIndex, FieldName(row), row.Id, $"{Title(row)}: optional field absent");
        }

        /// <summary>Occurrences, then character type, size and value of each item.</summary>
        public static TestResult Present(MrtFieldRow row, int recordIndex, int occurrences, IEnumerable<CheckedItem> items)
        {
            var problems = new List<string>();
            // Occurrence problems do not stop the item checks, so one Error can list occurrence,
            // size, type and value problems together.
            if (row.OccurrencesMin.HasValue && occurrences < row.OccurrencesMin)
            {
                problems.Add($"{occurrences} occurrences, at least {row.OccurrencesMin} required");
            }
            if (row.OccurrencesMax.HasValue && occurrences > row.OccurrencesMax)
            {
                problems.Add($"{occurrences} occurrences, at most {row.OccurrencesMax} allowed");
            }
            var number = 0;
            foreach (var item in items)
            {
                number++;
                var where = $"item {number} '{item.Text}'";
                // && binds tighter than ||, so each bound applies only when it is set. With
                // SizeMin 2, SizeMax null and size 1, the message reads "allowed 2..".
                if (row.SizeMin.HasValue && item.Size < row.SizeMin || row.SizeMax.HasValue && item.Size > row.SizeMax)
                {
                    problems.Add($"{where}: size {item.Size}, allowed {row.SizeMin}..{row.SizeMax}");
                }
                if (row.CharacterType != null && !OfCharacterType(item.Text, row.CharacterType))
                {
                    problems.Add($"{where}: not of character type {row.CharacterType}");
                }
                // Matching is exact and case-sensitive string equality, after the table's values
                // were trimmed when read.
                if (row.Values.Count > 0 && !row.Values.Contains(item.Text))
                {
                    problems.Add($"{where}: not one of {string.Join("|", row.Values)}");
                }
                if (row.RangeMin.HasValue || row.RangeMax.HasValue)
                {
                    // Invariant culture with NumberStyles.Number accepts a sign, surrounding
                    // spaces, a decimal point and thousands separators, so "1,000" is 1000. Text
                    // that is not a number is reported and its range is not checked.
                    if (!decimal.TryParse(item.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
                    {
                        problems.Add($"{where}: not a number");
                    }
                    else if (value < row.RangeMin || value > row.RangeMax)
                    {
                        // A comparison against a null bound is false, so an unset bound never
                        // fails. With RangeMax 29 and a value of 40, only 40 > 29 holds.
                        problems.Add($"{where}: out of range {row.RangeMin}..{row.RangeMax}");
                    }
                }
            }
            return problems.Count == 0
                ? new TestResult(eTestResult.Pass, recordIndex, FieldName(row), row.Id, $"{Title(row)}: conforms")
                : new TestResult(eTestResult.Error, recordIndex, FieldName(row), row.Id, $"{Title(row)}: {string.Join("; ", problems)}");
        }

        /// <summary>
        /// Null Mnemonic or Name interpolate as empty, and TrimEnd removes the trailing spaces this
        /// leaves: "1.007  " becomes "1.007".
        /// </summary>
        private static string Title(MrtFieldRow row) => $"{FieldName(row)} {row.Mnemonic} {row.Name}".TrimEnd();

        /// <summary>B (binary) and U (any text) accept everything.</summary>
        private static bool OfCharacterType(string text, string type)
        {
            switch (type)
            {
                // Only ASCII digits and letters count. Empty text passes every type, because All
                // is true on an empty sequence.
                case "N": return text.All(c => c >= '0' && c <= '9');
                case "A": return text.All(IsLetter);
                case "AN": return text.All(c => IsLetter(c) || c >= '0' && c <= '9');
                case "ANS": return text.All(IsPrintable);
                // NS is printable ASCII without letters: digits, space and punctuation.
                case "NS": return text.All(c => IsPrintable(c) && !IsLetter(c));
                case "H": return text.All(c => "0123456789ABCDEFabcdef".IndexOf(c) >= 0);
                // U, B and any type not listed here accept all text, so an unknown type read from
                // a table is never reported by this check.
                default: return true;
            }
        }

        private static bool IsLetter(char c) => c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z';

        private static bool IsPrintable(char c) => c >= ' ' && c <= '~';
    }
}
