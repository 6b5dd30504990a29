/*
 * Loads a traditional file into a TraditionalTransaction and runs structural checks on it,
 * appending one Pass or Error result per check to the transaction's own Results list. A read
 * failure does not throw: Load empties the transaction and sets ParseError, and Test then reports
 * that as one Critical result. Test checks each record's length, field order and field-number
 * order, then compares record 0's 1.003 with the records present. The hash property rereads the
 * file on every call, so it reflects the file on disk now rather than the bytes that were parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Hash.Algorithms;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Cts
{
    /// <summary>
    /// A traditional file under test and its structural checks (lengths, 1.003, field order).
    /// </summary>
    public class TraditionalCts
    {
        public TraditionalCts()
        {
            // FileUnderTestPath stays null here, so the hash property returns an empty string.
            Transaction = new TraditionalTransaction();
        }

        /// <summary>Reads the file into a new transaction.</summary>
        public TraditionalCts(string path)
        {
            Load(path, new TraditionalTransaction());
        }

        /// <summary>Reads path (unreadable: ParseError says why) and parses it into the given transaction.</summary>
        protected void Load(string path, TraditionalTransaction transaction)
        {
            // Transaction is set before reading, so after a read failure the caller still holds
            // the passed-in transaction carrying ParseError.
            Transaction = transaction;
            FileUnderTestPath = path;
            byte[] data;
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                // Clearing Records and Data keeps nothing from an earlier load next to the error.
                transaction.Records.Clear();
                transaction.Data = null;
                transaction.ParseError = $"The file could not be read: {e.Message}";
                return;
            }
            transaction.Parse(data);
        }

        public TraditionalTransaction Transaction { get; protected set; }

        public string FileUnderTestPath { get; set; }

        /// <summary>SHA-512 of the file as it is on disk now; empty when it cannot be read.</summary>
        public string FileUnderTest_SHA2_512_Hash
        {
            get
            {
                // Any failure, including a null or missing path, yields an empty string instead of
                // an exception.
                try
                {
                    var sha = new Sha2_512();
                    sha.ComputeByteArray(File.ReadAllBytes(FileUnderTestPath));
                    return sha.HashSummary;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>The results of the last test (the transaction's list).</summary>
        public List<TestResult> Results => Transaction.Results;

        /// <summary>
        /// Appends one result per structural check: each record's length field, 1.003 against the
        /// records, x.001/x.002 first and field numbers ascending and unique. A parse error gives one
        /// Critical result instead.
        /// </summary>
        public virtual void Test()
        {
            var t = Transaction;
            // A parse error replaces every other check with a single Critical result at record
            // index -1, meaning the transaction. Results are not cleared here, so a second call
            // appends a second set.
            if (t.ParseError != null)
            {
                Results.Add(new TestResult(eTestResult.Critical, -1, string.Empty, "Parse", t.ParseError));
                return;
            }
            for (var i = 0; i < t.Records.Count; i++)
            {
                var record = t.Records[i];
                // The length is counted from the record as its fields write it now, not from the
                // bytes read, so an edited field changes it.
                var length = record.Write().Count();
                var field = record.GetField(1);
                // A binary record's LEN is four big-endian bytes, so 00 00 01 2C reads as 300. A
                // tagged x.001 is decimal text. Missing or non-numeric text gives null, and null
                // never equals the length.
                var stated = field == null ? (uint?)null
                    : record.IsBinary ? TraditionalRecord.BigEndianValue(field.SubFields[0].InformationItems[0].Data, 0, 4)
                    : uint.TryParse(field.Value, out var n) ? n : (uint?)null;
                Add(stated == length, i, $"{record.RecordType}.001", "Length",
                    $"The record's length field says {stated?.ToString() ?? "nothing"}; the record has {length} bytes.");
                // Binary records have fixed header positions, so the tagged order checks are
                // skipped.
                if (record.IsBinary) continue;
                var numbers = record.Fields.Select(f => f.FieldNumber).ToList();
                // This needs at least two fields. For example, 1, 2, 3 passes, while 2, 1 or a
                // lone 1 fails.
                Add(numbers.Count >= 2 && numbers[0] == 1 && numbers[1] == 2, i, string.Empty, "Order",
                    $"Fields {record.RecordType}.001 and {record.RecordType}.002 come first (found {string.Join(", ", numbers.Take(2))}).");
                // Each adjacent pair must strictly increase, so 1, 2, 2 fails; a record with zero
                // or one field passes, because All is true on an empty sequence.
                Add(numbers.Zip(numbers.Skip(1), (a, b) => a < b).All(x => x), i, string.Empty, "Field numbers",
                    $"Field numbers ascend and are unique ({string.Join(", ", numbers)}).");
            }
            // 1.003 is read from record 0, so this check runs only when a record exists.
            if (t.Records.Count > 0) TestToc(t);
        }

        private void TestToc(TraditionalTransaction t)
        {
            var toc = TraditionalTransaction.ReadToc(t.Records[0]);
            var field = t.Records[0].GetField(3);
            // The count is the second item of 1.003's first subfield. It must equal the number of
            // records after the first, for example "3" for four records.
            var count = field?.SubFields.FirstOrDefault()?.InformationItems.ElementAtOrDefault(1)?.Value;
            // Each later record becomes a (type, IDC) pair, with -1 when its IDC text is not a
            // number. The table's entries after its first must match these pairs in order.
            var present = t.Records.Skip(1).Select(r => (r.RecordType, int.TryParse(TraditionalTransaction.IdcText(r), out var idc) ? idc : -1));
            Add(field != null && count == (t.Records.Count - 1).ToString() && toc.Skip(1).SequenceEqual(present), 0, "1.003", "1.003",
                $"1.003 lists the records present (type and IDC of {t.Records.Count - 1} records).");
        }

        /// <summary>
        /// Structural checks give only Pass or Error; Critical comes only from the parse-error path
        /// in Test.
        /// </summary>
        private void Add(bool pass, int recordIndex, string field, string row, string text)
        {
            Results.Add(new TestResult(pass ? eTestResult.Pass : eTestResult.Error, recordIndex, field, row, text));
        }
    }
}
