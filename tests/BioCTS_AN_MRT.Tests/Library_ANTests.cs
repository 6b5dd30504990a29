/*
 * Tests for parsing, writing, editing and checking transactions made of tagged and binary records
 * built by TestTransactions. A parsed transaction must write back the same bytes, and edits
 * followed by AutoFix must restore the lengths and the 1.003 table. Bad input must give one
 * Critical result without throwing. Checks run through a small TraditionalCts subclass that takes
 * an in-memory transaction instead of a file path.
 */
using System.IO;
using System.Linq;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Cts;
using Xunit;
using static GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Tests.TestTransactions;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Tests
{
    public class Library_ANTests
    {
        /// <summary>
        /// Lets the checks run on a transaction already in memory; the file-path constructor is
        /// used only in the bad-file test.
        /// </summary>
        private class Cts : TraditionalCts
        {
            public Cts(TraditionalTransaction transaction) => Transaction = transaction;
        }

        /// <summary>
        /// Returns just the outcome of each check in result order, so a test can compare whole
        /// sequences or pick one by index.
        /// </summary>
        private static eTestResult[] Test(TraditionalTransaction t)
        {
            t.Clear();
            var cts = new Cts(t);
            cts.Test();
            return cts.Results.Select(r => r.Result).ToArray();
        }

        [Fact]
        public void WriteAfterParseGivesTheSameBytesAndPassesTheStructuralChecks()
        {
            var t = ParseConforming();
            Assert.Null(t.ParseError);
            // Record order follows the 1.003 table: Type-1, Type-2, the binary Type-4 and the
            // Type-14.
            Assert.Equal(new[] { 1, 2, 4, 14 }, t.Records.Select(r => r.RecordType));
            Assert.Equal(Conforming(), t.Write());
            // Index 5 is the sixth field of the binary record, whose name carries both its field
            // number and its mnemonic.
            Assert.Equal("4.006 HLL", t.Records[2].Fields[5].Name);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 999 }, t.Records[2].Fields.Select(f => f.FieldNumber));
            // Subfield 0 of 1.003 holds the count, and each later subfield is a record type and
            // IDC pair, here Type-2 with IDC 00.
            Assert.Equal(new[] { "2", "00" }, t.Records[0].GetField(3).SubFields[1].InformationItems.Select(i => i.Value));
            // 4 length checks, 2 order checks for each of the 3 tagged records, 1.003
            Assert.Equal(Enumerable.Repeat(eTestResult.Pass, 4 + 3 * 2 + 1), Test(t));
        }

        [Fact]
        public void ValueOfAnotherLengthThenAutoFixGivesTheRightLengths()
        {
            var t = ParseConforming();
            // Lengthens the TCN from 7 to 14 characters without touching 1.001, so the stated
            // length is now too short.
            t.Records[0].GetField(9).SubFields[0].InformationItems[0].Value = "TCN0001-LONGER";
            // the stale 1.001 still parses (the record ends at its FS), and the length check fails
            t.Parse(t.Write());
            Assert.Null(t.ParseError);
            // The first result is an error because the stale length no longer matches the written
            // record.
            Assert.Equal(eTestResult.Error, Test(t)[0]);

            // Grows the Type-4 image from 64 to 100 bytes so AutoFix must also rewrite a binary
            // length.
            t.Records[2].GetField(999).SubFields[0].InformationItems[0].Data = new byte[100];
            t.AutoFix();
            Assert.Equal(t.Records[0].Write().Count().ToString(), t.Records[0].GetField(1).Value);
            // The binary record length is a 4-byte big-endian count: 18 header bytes plus 100
            // image bytes gives 118.
            Assert.Equal(new byte[] { 0, 0, 0, 118 }, t.Records[2].GetField(1).SubFields[0].InformationItems[0].Data);
            t.Parse(t.Write());
            Assert.Null(t.ParseError);
            // Re-parsing after the fix keeps the edited value.
            Assert.Equal("TCN0001-LONGER", t.Records[0].GetField(9).Value);
            Assert.All(Test(t), r => Assert.Equal(eTestResult.Pass, r));
        }

        [Fact]
        public void RecordRemovedThenAutoFixTocTableListsWhatIsLeft()
        {
            var t = ParseConforming();
            // Removes the Type-2 record but leaves 1.003 still listing it and its count of 3.
            t.Records.RemoveAt(1);
            // before the fix, the binary record is still found by its IDC in the stale 1.003
            t.Parse(t.Write());
            Assert.Null(t.ParseError);
            Assert.Equal(new[] { 1, 4, 14 }, t.Records.Select(r => r.RecordType));
            Assert.Contains(eTestResult.Error, Test(t));

            // Rebuilds 1.003 from the records left: a count of 2, then Type-4 with IDC 01 and
            // Type-14 with IDC 02.
            t.AutoFixTocTable(true);
            Assert.Null(t.ParseError);
            Assert.Equal($"1{US}2{RS}4{US}01{RS}14{US}02", t.Records[0].GetField(3).Value);
            // AutoFix then settles the lengths, after which every check passes.
            t.AutoFix();
            Assert.All(Test(t), r => Assert.Equal(eTestResult.Pass, r));
        }

        [Fact]
        public void AddRecordTakesTheNextIdcAndKeepsTheTransactionConforming()
        {
            var t = ParseConforming();
            // The existing IDCs are 00, 01 and 02, so the new record takes 03 and is appended to
            // 1.003 with the count raised from 3 to 4.
            var added = t.AddRecord(2);
            Assert.Equal("03", added.GetField(2).Value);
            Assert.Equal($"1{US}4{RS}2{US}00{RS}4{US}01{RS}14{US}02{RS}2{US}03", t.Records[0].GetField(3).Value);
            t.Parse(t.Write());
            Assert.Equal(5, t.Records.Count);
            Assert.All(Test(t), r => Assert.Equal(eTestResult.Pass, r));
        }

        [Theory]
        [InlineData("truncated in 14.999", 3)]
        [InlineData("truncated in the Type-4 record", 2)]
        [InlineData("junk after the last record", 4)]
        [InlineData("empty", 0)]
        [InlineData("not a transaction", 0)]
        public void BadFileGivesOneCriticalResultAndNoExceptionAndIsWrittenBackAsItWas(string name, int recordsRead)
        {
            var good = Conforming();
            var type14 = ParseConforming().Records[3].Data.Length;
            // Dropping the last 20 bytes cuts into the Type-14 image, so three records are read.
            // The Type-4 case drops the whole Type-14 plus 30 more bytes, ending inside the
            // 82-byte Type-4. The default case appends three junk bytes after four good records.
            var bytes = name == "truncated in 14.999" ? good.Take(good.Length - 20)
                : name == "truncated in the Type-4 record" ? good.Take(good.Length - type14 - 30)
                : name == "empty" ? good.Take(0)
                : name == "not a transaction" ? System.Text.Encoding.ASCII.GetBytes(name) : good.Concat(new byte[] { 9, 9, 9 });
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, bytes.ToArray());
                var cts = new TraditionalCts(path);
                cts.Test();
                Assert.NotNull(cts.Transaction.ParseError);
                Assert.Equal(recordsRead, cts.Transaction.Records.Count);
                // However the parse fails, the check list is a single Critical result, and the
                // file hash is still filled in.
                Assert.Equal(eTestResult.Critical, Assert.Single(cts.Results).Result);
                Assert.NotEmpty(cts.FileUnderTest_SHA2_512_Hash);
                // the editor tests Parse(Write()): the same fault, and Save gives the file back
                var error = cts.Transaction.ParseError;
                // Write returns the file's bytes unchanged even though parsing stopped part way,
                // so saving a faulty file loses nothing.
                Assert.Equal(bytes, cts.Transaction.Write());
                cts.Transaction.Parse(cts.Transaction.Write());
                Assert.Equal(error, cts.Transaction.ParseError);
            }
            finally
            {
                File.Delete(path);
            }
            // A path that does not exist also gives one Critical result rather than an exception.
            var missing = new TraditionalCts(path + name);
            missing.Test();
            Assert.Equal(eTestResult.Critical, Assert.Single(missing.Results).Result);
        }

        [Fact]
        public void Type4AndType14ImagesHaveTheirFormatAndSize()
        {
            var t = ParseConforming();
            // A Type-1 record has no image, so GetImage returns null.
            Assert.Null(t.Records[0].GetImage());
            var raw = t.Records[2].GetImage();
            // The 8x8 size and the 64 data bytes match the binary record built in
            // TestTransactions.
            Assert.Equal((eImageFormat.Raw, 64, 8u, 8u), (raw.Format, raw.Data.Length, raw.GetFeature(eImageFeature.Width).Value, raw.GetFeature(eImageFeature.Height).Value));
            var png = t.Records[3].GetImage();
            Assert.Equal((eImageFormat.Png, 60, 10u, 6u), (png.Format, png.Data.Length, png.GetFeature(eImageFeature.Width).Value, png.GetFeature(eImageFeature.Height).Value));

            // The format follows each record's compression item: 4.008 for the binary Type-4 and
            // 14.011 for the Type-14.
            t.Records[2].GetField(8).SubFields[0].InformationItems[0].Value = "01";
            t.Records[3].GetField(11).SubFields[0].InformationItems[0].Value = "JP2L";
            Assert.Equal(eImageFormat.Wsq, t.Records[2].GetImage().Format);
            Assert.Equal(eImageFormat.Jp2L, t.Records[3].GetImage().Format);
        }
    }
}
