/*
 * Tests for the reader that loads MRT configuration files and their table files, runs the XML and
 * traditional checks they define, and reports faults. Each test writes its own configuration and
 * table XML into a fresh temporary directory and builds a reader on it with Read. It then inspects
 * the loaded configurations, the status messages, the error log and its written report, or the
 * check results. Table and configuration faults are logged and the faulty configuration is
 * dropped, while a file without a root element raises an exception naming that file. The default
 * configuration beside the test binaries supplies the full tables used by the check tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Exceptions;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests;
using Xunit;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Tests
{
    public class MrtReaderTests : IDisposable
    {
        /// <summary>
        /// Configuration copied next to the test assembly; it names two configurations, Type1_Base
        /// and All_Tables.
        /// </summary>
        private static readonly string DefaultConfig =
            Path.Combine(AppContext.BaseDirectory, "configurations", "default", "configurations.xml");

        /// <summary>
        /// A new directory name per test class instance; xUnit creates an instance for each test,
        /// so tests never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mrt-" + Guid.NewGuid().ToString("N"));

        public MrtReaderTests() => Directory.CreateDirectory(_dir);

        /// <summary>
        /// Removes the directory and everything written into it once the test ends.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Writes text into the test's directory and returns the full path; configurations there
        /// name their tables by file name alone.
        /// </summary>
        private string Write(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static ANSI_PELSALIO_MRT_Reader Read(string configPath, List<string> statuses = null)
        {
            var reader = new ANSI_PELSALIO_MRT_Reader(configPath, true);
            if (statuses != null)
            {
                // Subscribed before ParseTables so the very first status message is captured.
                reader.StatusUpdatedEvent += statuses.Add;
            }
            reader.ParseTables(true);
            return reader;
        }

        [Fact]
        public void DefaultConfigurationLoadsWithStatusStepsAndSummary()
        {
            var statuses = new List<string>();
            var reader = Read(DefaultConfig, statuses);

            Assert.Equal(0, reader.ErrorReporter.MrtExceptionLog.TotalMrtExceptions);
            Assert.Equal(new[] { "Type1_Base", "All_Tables" }, reader.MrtConfigs.Select(c => c.GetName()));
            foreach (var config in reader.MrtConfigs)
            {
                // batch columns, check boxes and combo items all use the same text for these names
                Assert.Equal(config.GetName(), config.GenericConfig.Settings.Name);
                Assert.Equal(config.GetName(), config.GetName(true, null));
                Assert.Equal(config.GetName(), config.SerialNumber);
            }
            // All_Tables lists the five table files that the summary check below looks for.
            Assert.Equal(5, reader.MrtConfigs[1].GenericConfig.Settings.TableFiles.Count);
            Assert.Contains(reader.MrtConfigs[1].FieldRows, r => r.RecordType == 14 && r.Mnemonic == "CGA" && r.XPath != null);

            Assert.StartsWith("Reading configuration file", statuses[0]);
            Assert.Contains("Building configuration: All_Tables", statuses);
            // Five "Reading table" messages appear in all, and the last message reports how many
            // configurations loaded.
            Assert.Equal(5, statuses.Count(s => s.StartsWith("Reading table: ")));
            Assert.StartsWith("Configurations loaded: 2", statuses.Last());

            var summary = reader.AnsiPelsalioMrtSummaryReporter.Summary();
            Assert.Contains("Configuration Type1_Base", summary);
            Assert.Contains("Configuration All_Tables", summary);
            foreach (var table in new[] { "type1.xml", "type2.xml", "type4.xml", "type10.xml", "type14.xml" })
            {
                Assert.Contains(table, summary);
            }
        }

        [Fact]
        public void TableAndConfigurationFaultsAreCountedAndReported()
        {
            // A table that loads without faults, shared by the Good and good configurations.
            const string good = "<MrtTable><Record RecordType=\"1\" Min=\"1\" Max=\"1\" /></MrtTable>";
            Write("good.xml", good);
            Write("bad.xml", "<MrtTable>\n<Field RecordType=\"1\" FieldNumber=\"2\" SizeMin=\"x\" />\n</MrtTable>");
            Write("minmax.xml", "<MrtTable>\n\n<Field RecordType=\"1\" FieldNumber=\"2\" SizeMin=\"5\" SizeMax=\"2\" />\n</MrtTable>");
            var config = Write("configs.xml", string.Join("\n",
                "<Configurations>",
                "<Configuration Name=\"Good\"><Table File=\"good.xml\" /></Configuration>",
                "<Configuration Name=\"Missing\"><Table File=\"missing.xml\" /></Configuration>",
                "<Configuration Name=\"Bad\"><Table File=\"bad.xml\" /></Configuration>",
                "<Configuration Name=\"MinMax\"><Table File=\"minmax.xml\" /></Configuration>",
                "<Configuration Name=\"good\"><Table File=\"good.xml\" /></Configuration>",
                "</Configurations>"));

            var reader = Read(config);

            // One fault each for the missing file, the bad value, the min-max pair and the
            // duplicate name gives 4.
            Assert.Equal(4, reader.ErrorReporter.MrtExceptionLog.TotalMrtExceptions);
            // Every configuration with a fault is dropped, including the later one whose name
            // clashes only by case.
            Assert.Equal(new[] { "Good" }, reader.MrtConfigs.Select(c => c.GetName()));
            // The reports and deeper folders don't exist yet; the report writer creates them.
            var reportPath = Path.Combine(_dir, "reports", "deeper", "errors.txt");
            FileOutput.WriteAnMrtErrorReport(reportPath, reader.ErrorReporter, true, false, false);
            var report = File.ReadAllText(reportPath);
            Assert.Contains("Total errors: 4", report);
            // Each report line names the file, the line and the attribute at fault, then the
            // message.
            Assert.Contains("configs.xml (line 3, File): missing file: ", report);
            Assert.Contains("bad.xml (line 2, SizeMin): bad value 'x'", report);
            Assert.Contains("minmax.xml (line 3, SizeMin): minimum above maximum", report);
            Assert.Contains("configs.xml (line 6, Name): duplicate configuration name 'good'", report);
        }

        [Fact]
        public void FileWithNoRootElementRaisesWithItsPath()
        {
            // A declaration and a comment but no element, which is not a loadable document.
            var config = Write("empty.xml", "<?xml version=\"1.0\"?>\n<!-- nothing -->");
            var reader = new ANSI_PELSALIO_MRT_Reader(config, true);
            // Unlike table faults, this one stops ParseTables with an exception that carries the
            // document's path.
            var ex = Assert.Throws<XmlDocumentMissingRootElementException>(() => reader.ParseTables(true));
            Assert.Equal(config, ex.Document.DocumentPath);
            // the Options tab reads only the error log of a reader whose worker ended with it
            Assert.Equal(1, reader.ErrorReporter.MrtExceptionLog.TotalMrtExceptions);

            // An empty table file fails the same way, and the exception names the table rather
            // than the configuration that refers to it.
            var table = Write("table.xml", "");
            config = Write("configs.xml", "<Configurations><Configuration Name=\"A\"><Table File=\"table.xml\" /></Configuration></Configurations>");
            ex = Assert.Throws<XmlDocumentMissingRootElementException>(() => Read(config));
            Assert.Equal(table, ex.Document.DocumentPath);
        }

        [Fact]
        public void NamesThatAreNotElementNamesAreMadeValid()
        {
            // A name that starts with a digit and contains a space and a hyphen, none of which an
            // XML element name may have.
            var config = Write("configs.xml", "<Configurations><Configuration Name=\"2024 base-set\"><Table File=\"t.xml\" /></Configuration></Configurations>");
            Write("t.xml", "<MrtTable />");
            var mrt = Read(config).MrtConfigs.Single();
            Assert.Equal("2024 base-set", mrt.GetName());
            // GetName(true) puts an underscore before the leading digit and turns the space and
            // hyphen into underscores.
            Assert.Equal("_2024_base_set", mrt.GetName(true));
            // The serial number is the element-safe name; for names already valid it equals
            // GetName(), as the default-configuration test shows.
            Assert.Equal(mrt.GetName(true), mrt.SerialNumber);
        }

        /// <summary>The minimal XML transaction that passes the default tables.</summary>
        internal const string ConformingXml =
            "<itl:BiometricInformationExchangePackage xmlns:itl=\"urn:example:itl\" xmlns:nc=\"urn:example:nc\" xmlns:bio=\"urn:example:bio\">" +
            "<itl:PackageInformationRecord><bio:Transaction>" +
            "<bio:TransactionCategoryCode>CRM</bio:TransactionCategoryCode>" +
            "<bio:TransactionDestinationOrganization><nc:OrganizationIdentification><nc:IdentificationID>DAI000000</nc:IdentificationID></nc:OrganizationIdentification></bio:TransactionDestinationOrganization>" +
            "<bio:TransactionOriginatingOrganization><nc:OrganizationIdentification><nc:IdentificationID>ORI000000</nc:IdentificationID></nc:OrganizationIdentification></bio:TransactionOriginatingOrganization>" +
            "<bio:TransactionControlIdentification><nc:IdentificationID>TCN0001</nc:IdentificationID></bio:TransactionControlIdentification>" +
            "</bio:Transaction></itl:PackageInformationRecord>" +
            "<itl:PackageFingerprintImageRecord><bio:ImageReferenceIdentification><nc:IdentificationID>02</nc:IdentificationID></bio:ImageReferenceIdentification>" +
            "<bio:FingerprintImage><bio:ImageCaptureDetail><bio:CaptureOrganization><nc:OrganizationIdentification><nc:IdentificationID>ORI000000</nc:IdentificationID></nc:OrganizationIdentification></bio:CaptureOrganization></bio:ImageCaptureDetail>" +
            "<bio:ImageCompressionAlgorithmText>PNG</bio:ImageCompressionAlgorithmText>" +
            "<bio:FingerprintImagePosition><bio:FingerPositionCode>1</bio:FingerPositionCode></bio:FingerprintImagePosition></bio:FingerprintImage>" +
            "</itl:PackageFingerprintImageRecord></itl:BiometricInformationExchangePackage>";

        [Fact]
        public void XmlChecksFollowTheXPathsAndLevels()
        {
            var all = Read(DefaultConfig).MrtConfigs.Single(c => c.GetName() == "All_Tables");
            var document = new XmlDocument();
            document.LoadXml(ConformingXml);
            // With a conforming package every result passes, and the fingerprint record, second in
            // the package, is reported at RecordIndex 1.
            var results = XmlChecks.Run(all, document, new TestingOptions());
            Assert.All(results, r => Assert.Equal(eTestResult.Pass, r.Result));
            Assert.Contains(results, r => r.Field == "14.011" && r.RecordIndex == 1);

            // GIF is not an allowed compression for 14.011 and an empty TCN fails 1.009, giving
            // exactly these two errors in this order.
            document.LoadXml(ConformingXml.Replace(">PNG<", ">GIF<").Replace("TCN0001", ""));
            var errors = XmlChecks.Run(all, document, new TestingOptions()).Where(r => r.Result == eTestResult.Error).ToList();
            Assert.Equal(new[] { "1.009", "14.011" }, errors.Select(r => r.Field));
            Assert.Contains("not one of", errors[1].Text);

            // a level-2 row runs only when LEVEL2 is included
            Write("l2.xml", "<MrtTable><Field RecordType=\"1\" FieldNumber=\"9\" Mandatory=\"true\" SizeMin=\"20\" Level=\"2\" XPath=\"//*[local-name()='TransactionControlIdentification']/*\" /></MrtTable>");
            var l2 = Read(Write("c.xml", "<Configurations><Configuration Name=\"L2\"><Table File=\"l2.xml\" /></Configuration></Configurations>")).MrtConfigs.Single();
            document.LoadXml(ConformingXml);
            var options = new TestingOptions();
            // Default options leave level 2 out, so the row yields no result at all rather than a
            // pass.
            Assert.Empty(XmlChecks.Run(l2, document, options));
            options.IncludeTestLevel(eLevel.LEVEL2);
            // With level 2 included, the 7-character TCN0001 is under the minimum of 20 and fails,
            // reported as size 7.
            Assert.Contains("size 7", XmlChecks.Run(l2, document, options).Single(r => r.Result == eTestResult.Error).Text);
        }
            [Fact]
        public void BinaryHeaderItemsAreCheckedAsIntegers()
        {
            // configs[1] below is All_Tables, the second configuration in the default file.
            var configs = Read(DefaultConfig).MrtConfigs;
            var transaction = TestTransactions.ParseConforming();
            var options = new TestingOptions();

            // binary header items read as integers: GCA 5 is not in 0|1
            transaction.Records.Single(r => r.RecordType == 4).GetField(8).SubFields[0].InformationItems[0].Data = new byte[] { 5 };
            // Single fails unless 4.008 is the only error, so no other check is upset by the
            // edited byte.
            var error = TraditionalChecks.Run(configs[1], transaction, options).Single(r => r.Result == eTestResult.Error);
            Assert.Equal("4.008", error.Field);
            Assert.Contains("item 1 '5': not one of 0|1", error.Text);
        }
    }
}
