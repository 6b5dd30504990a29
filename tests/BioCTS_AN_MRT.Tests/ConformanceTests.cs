/*
 * xUnit tests that run the traditional and XML conformance checkers against the default
 * configuration copied next to the test binaries. They check overall results, the failing row's
 * Id, report counts, printed reports, XML serialization and batch statistics. The configurations
 * are loaded once into a static list that every test shares, and each test instance writes its
 * files into its own temporary folder, deleted in Dispose. Traditional files start from the
 * conforming sample with at most one field removed or changed, and XML files come from a fixed
 * string. Failures are matched by row Id, not by row position in a table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Reporting;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests;
using Xunit;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Tests
{
    /// <summary>Files tested against the shipped default configuration, their reports and the batch summary.</summary>
    public class ConformanceTests : IDisposable
    {
        /// <summary>
        /// Built once, when the class is first used. A missing or broken default configuration
        /// therefore fails every test at type initialization.
        /// </summary>
        private static readonly List<MrtConfig> Configs = LoadDefaultConfigs();

        // An XML transaction holding the Type-1 fields that the default tables reach through XPaths.
        private const string Xml =
            "<Package><PackageInformationRecord><Transaction>" +
            "<TransactionCategoryCode>CRM</TransactionCategoryCode>" +
            "<TransactionDestinationOrganization><OrganizationIdentification><IdentificationID>DAI000000</IdentificationID></OrganizationIdentification></TransactionDestinationOrganization>" +
            "<TransactionOriginatingOrganization><OrganizationIdentification><IdentificationID>ORI000000</IdentificationID></OrganizationIdentification></TransactionOriginatingOrganization>" +
            "<TransactionControlIdentification><IdentificationID>TCN0001</IdentificationID></TransactionControlIdentification>" +
            "</Transaction></PackageInformationRecord></Package>";

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh folder, and the
        /// Guid keeps parallel runs apart.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ConformanceTests_" + Guid.NewGuid())).FullName;

        /// <summary>
        /// Recursive, so every file a test wrote goes with the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        private static List<MrtConfig> LoadDefaultConfigs()
        {
            var reader = new ANSI_PELSALIO_MRT_Reader(Path.Combine(AppContext.BaseDirectory, "configurations", "default", "configurations.xml"), true);
            reader.ParseTables(true);
            return reader.MrtConfigs;
        }

        /// <summary>
        /// Single throws when the name is missing or appears twice, so a renamed configuration
        /// fails the test at once.
        /// </summary>
        private static MrtConfig Config(string name) => Configs.Single(c => c.GetName() == name);

        /// <summary>
        /// Only LEVEL1 rows are searched. If several rows match, the first in FieldRows wins, and
        /// First throws when none match.
        /// </summary>
        private static string RowId(MrtConfig config, int recordType, int fieldNumber) =>
            config.FieldRows.First(r => r.RecordType == recordType && r.FieldNumber == fieldNumber && r.Level == eLevel.LEVEL1).Id;

        private string Write(string name, byte[] data)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>The conforming sample, with one field removed (value null) or set, lengths fixed.</summary>
        private string Traditional(string name, int record = 0, int field = 0, string value = null)
        {
            // Parsed anew on each call, so changes never carry over between files.
            TraditionalTransaction transaction = TestTransactions.ParseConforming();
            var target = transaction.Records[record];
            // Null removes every field with that number from the record. Otherwise only the first
            // item of the first subfield is changed.
            if (value == null) target.Fields.RemoveAll(f => f.FieldNumber == field);
            else target.GetField(field).SubFields[0].InformationItems[0].Value = value;
            // Runs after the change, so what it fixes accounts for the removed or altered field.
            transaction.AutoFix();
            return Write(name, transaction.Write());
        }

        private static TraditionalCtsMrt TestTraditional(string configName, string path, TestingOptions options = null)
        {
            var cts = new TraditionalCtsMrt(Config(configName), path, true, options ?? new TestingOptions());
            cts.Test();
            return cts;
        }

        private static NiemCtsMrt TestXml(string configName, string path)
        {
            var cts = new NiemCtsMrt(Config(configName), path, new TestingOptions());
            cts.Process();
            return cts;
        }

        [Fact]
        public void ConformingTraditionalFilePasses()
        {
            // Default options, so only LEVEL1 rows run.
            var cts = TestTraditional("All_Tables", Write("good.an2", TestTransactions.Conforming()));

            Assert.Equal(eOverallResult.Pass, cts.OverallResult);
            var report = cts.MakeReport(cts.FileUnderTestPath, "result.txt");
            Assert.Equal(report.TotalNumberOfTests, report.NumberOfPassingTests);
            // Guards against a pass that means nothing because almost no checks ran.
            Assert.True(report.TotalNumberOfTests > 10);
        }

        /// <summary>
        /// The record index and the record type differ, so the type is passed to find the row Id.
        /// Record 3 is Type-14, where "40" is above 0..29.
        /// </summary>
        [Theory]
        [InlineData(0, 7, null, 1)]   // 1.007 DAI, mandatory, removed
        [InlineData(3, 3, "40", 14)]  // 14.003 IMP, range 0..29
        public void BrokenTraditionalFileFailsNamingTheRow(int record, int field, string value, int recordType)
        {
            var config = Config("All_Tables");
            var cts = TestTraditional("All_Tables", Traditional("bad.an2", record, field, value));
            var failingRow = RowId(config, recordType, field);

            Assert.Equal(eOverallResult.CONFORMANCE_TEST_FAILED, cts.OverallResult);
            var errors = cts.Results.Where(r => r.Result == eTestResult.Error).ToList();
            // Other rows may fail as well; only the changed field's row is required among the
            // errors.
            Assert.Contains(errors, r => r.Row == failingRow);
            var report = cts.MakeReport(cts.FileUnderTestPath, "result.txt");
            Assert.Equal(errors.Count, report.NumberOfErrorTests);
            Assert.Equal(cts.Results.Count, report.TotalNumberOfTests);

            // false prints every result, including Pass lines; true prints errors only, which the
            // next two asserts tell apart.
            var full = cts.PrintResultsReport(false);
            var errorsOnly = cts.PrintResultsReport(true);
            Assert.Contains($"[{failingRow}]", errorsOnly);
            Assert.Contains("Configuration: All_Tables", errorsOnly);
            Assert.Contains(Environment.NewLine + "Pass: ", full);
            Assert.DoesNotContain(Environment.NewLine + "Pass: ", errorsOnly);
        }

        [Fact]
        public void LevelTwoRowRunsOnlyWithLevelTwoIncluded()
        {
            var path = Write("good.an2", TestTransactions.Conforming());
            // Type1_Base must hold at least one LEVEL2 field row, or First throws.
            var levelTwo = Config("Type1_Base").FieldRows.First(r => r.Level == eLevel.LEVEL2).Id;
            var options = new TestingOptions();

            // The same options object is changed between the two runs, so the first run sees
            // LEVEL1 alone.
            Assert.DoesNotContain(TestTraditional("Type1_Base", path, options).Results, r => r.Row == levelTwo);
            options.IncludeTestLevel(eLevel.LEVEL2);
            Assert.Contains(TestTraditional("Type1_Base", path, options).Results, r => r.Row == levelTwo);
        }

        [Fact]
        public void XmlFilePassesAndAMissingElementFails()
        {
            var good = TestXml("All_Tables", Write("good.xml", Encoding.UTF8.GetBytes(Xml)));
            Assert.Equal(eOverallResult.Pass, good.OverallResult);
            Assert.NotEmpty(good.Results);

            // Removing this element leaves field 1.004 without a node. Exactly one error is
            // expected, so no other row may depend on it.
            var missing = Xml.Replace("<TransactionCategoryCode>CRM</TransactionCategoryCode>", string.Empty);
            var bad = TestXml("All_Tables", Write("bad.xml", Encoding.UTF8.GetBytes(missing)));
            Assert.Equal(eOverallResult.CONFORMANCE_TEST_FAILED, bad.OverallResult);
            Assert.Contains(bad.Results, r => r.Result == eTestResult.Error && r.Row == RowId(Config("All_Tables"), 1, 4));
            Assert.Equal(1, bad.MakeReport(bad.FileUnderTestPath, null).NumberOfErrorTests);
        }

        [Fact]
        public void UnparsableFilesGiveACriticalResult()
        {
            // Input that cannot be parsed must end as a single Critical result and not as an
            // exception from the test.
            var traditional = TestTraditional("All_Tables", Write("junk.an2", Encoding.ASCII.GetBytes("not a transaction")));
            var xml = TestXml("All_Tables", Write("junk.xml", Encoding.ASCII.GetBytes("<Package><unclosed></Package>")));

            // The shared ICtsMrt interface lets both kinds of checker be asserted the same way.
            foreach (var cts in new ICtsMrt[] { traditional, xml })
            {
                Assert.Equal(eOverallResult.CONFORMANCE_TEST_FAILED, cts.OverallResult);
                Assert.Equal(1, cts.MakeReport("x", "y").NumberOfCriticalTests);
                Assert.Contains("Critical: ", cts.PrintResultsReport(true));
            }
        }

        [Fact]
        public void XmlSerializerOutputIsWrittenAndReadsAsXml()
        {
            var traditional = TestTraditional("All_Tables", Write("good.an2", TestTransactions.Conforming()));
            var xml = TestXml("All_Tables", Write("good.xml", Encoding.UTF8.GetBytes(Xml)));

            Output.SetupTraditional_XmlSeralizerIfPossibleAndNecessary(traditional.TransactionUnderTest);
            var serializer = Output.Traditional_XmlSeralizer;
            // A second setup call must keep the first serializer instance.
            Output.SetupTraditional_XmlSeralizerIfPossibleAndNecessary(traditional.TransactionUnderTest);
            Assert.Same(serializer, Output.Traditional_XmlSeralizer);
            Output.SetupXml_XmlSeralizerIfPossibleAndNecessary(xml);

            var tradDoc = Serialize(Output.Traditional_XmlSeralizer, traditional.TransactionUnderTest);
            Assert.Equal("TraditionalTransactionMrt", tradDoc.DocumentElement.Name);
            // The conforming sample holds four records.
            Assert.Equal(4, tradDoc.SelectNodes("/*/Records/TraditionalRecord").Count);

            var xmlDoc = Serialize(Output.Xml_XmlSeralizer, xml);
            Assert.Equal("NiemCtsMrt", xmlDoc.DocumentElement.Name);
            // One TestResult element is expected per result.
            Assert.Equal(xml.Results.Count, xmlDoc.SelectNodes("/*/Results/TestResult").Count);
        }

        private XmlDocument Serialize(System.Xml.Serialization.XmlSerializer serializer, object value)
        {
            var path = Path.Combine(_dir, "out.xml");
            // The using block closes the stream before Load opens the same file.
            using (var stream = File.Create(path)) serializer.Serialize(stream, value);
            var document = new XmlDocument();
            document.Load(path);
            return document;
        }

        [Fact]
        public void BatchStatsSumTwoConfigurationsOverSeveralFiles()
        {
            var stats = new AN_MRT_BatchStats();
            // One conforming file and one with 14.003 out of range. Type1_Base is expected to pass
            // both, and All_Tables to fail the second.
            var traditionalFiles = new[] { Write("good.an2", TestTransactions.Conforming()), Traditional("imp.an2", 3, 3, "40") };
            var xmlFile = Write("good.xml", Encoding.UTF8.GetBytes(Xml));
            foreach (var name in new[] { "Type1_Base", "All_Tables" })
            {
                // The last argument marks XML files. The summary lines show it as "(Traditional)"
                // or "(XML)".
                foreach (var path in traditionalFiles) stats.AddReport(name, TestTraditional(name, path), path, false);
                stats.AddReport(name, TestXml(name, xmlFile), xmlFile, true);
            }

            var summary = stats.ReportSummary();
            // The configurations' sections are expected in the order they were added, so the
            // Type1_Base section is the text between the two headers.
            var type1 = summary.IndexOf("Configuration: Type1_Base", StringComparison.Ordinal);
            var all = summary.IndexOf("Configuration: All_Tables", StringComparison.Ordinal);
            Assert.True(type1 >= 0 && all > type1);
            // Three files per configuration: two traditional files and one XML file.
            Assert.Contains("Files tested: 3, Passing: 3, Failing: 0", summary.Substring(type1, all - type1));
            Assert.Contains("Files tested: 3, Passing: 2, Failing: 1", summary.Substring(all));
            Assert.Contains($"CONFORMANCE_TEST_FAILED (Traditional): {traditionalFiles[1]}", summary);
            Assert.Contains($"Pass (XML): {xmlFile}", summary);
        }
    }
}
