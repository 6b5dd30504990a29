/*
 * Unit tests for the shared helpers: hex text conversion, SHA-512 hashing, byte-array comparison
 * and the batch statistics. The statistics test checks that clearing test results keeps the
 * loaded-file counts, that a full clear zeroes everything, and that the label list has nine rows.
 */
using System;
using System.Linq;
using System.Text;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Hash.Algorithms;
using Xunit;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void HexTextRoundTripsAndRejectsBadText()
        {
            // Spaces are skipped and lower-case digits accepted on input, while output is upper
            // case with no separators.
            Assert.Equal("00FF1A", Hex.ByteArrayToHexString(Hex.HexStringToByteArray("00 ff1a")));
            // The space is not counted, so "ABC DE" is five nibbles.
            Assert.Equal(5u, Hex.HexStringLengthInNibbles("ABC DE"));
            // odd length reads as if it had a leading zero
            Assert.Equal(new byte[] { 0x0A, 0xBC }, Hex.HexStringToByteArray("ABC"));
            // A non-hex character raises FormatException rather than being skipped like a space.
            Assert.Throws<FormatException>(() => Hex.HexStringToByteArray("0G"));
        }

        [Fact]
        public void Sha512OfKnownBytes()
        {
            var sha = new Sha2_512();
            sha.ComputeByteArray(Encoding.ASCII.GetBytes("abc"));
            // HashSummary gives the digest of the last computed input as upper-case hex.
            Assert.Equal("DDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F", sha.HashSummary);
            Assert.True(ByteUtilities.ArraysAreEqual(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            // A null array compares unequal to a non-null one instead of throwing.
            Assert.False(ByteUtilities.ArraysAreEqual(new byte[] { 1, 2 }, null));
        }

        [Fact]
        public void ClearingResultsKeepsLoadedCountsInRowOrder()
        {
            var stats = new BatchStats("Base");
            // Every entry starts at 3 so the test can see which ones each clear resets.
            foreach (var entry in stats.Stats.Values) entry.StatValue = 3;
            // Only the pass and fail counts go back to 0, and the loaded counts keep their 3.
            stats.ClearTestResultStats();
            Assert.Equal(3, stats.Stats[eBatchStatType.FilesLoaded].StatValue);
            Assert.Equal(3, stats.Stats[eBatchStatType.XmlFilesLoaded].StatValue);
            Assert.Equal(0, stats.Stats[eBatchStatType.FilesPassing].StatValue);
            Assert.Equal(0, stats.Stats[eBatchStatType.TraditionalFilesFailing].StatValue);
            stats.ClearAllStats();
            Assert.Equal(0, stats.Stats[eBatchStatType.FilesLoaded].StatValue);

            // the grid's rows 0, 3 and 6 are the loaded counts
            var labels = new BatchStatLabels().AllStatLabels().ToList();
            Assert.Equal(9, labels.Count);
            Assert.Equal(new BatchStatEntry(eBatchStatType.TraditionalFilesLoaded).Label, labels[3]);
        }
    }
}
