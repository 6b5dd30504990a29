using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts
{
    /// <summary>
    /// An XML transaction tested against one configuration through the XPaths of its table rows.
    /// XmlSerializer writes it (file, configuration and results) as the XML output.
    /// </summary>
    public class NiemCtsMrt : ICtsMrt
    {
        private readonly MrtConfig _config;
        private readonly TestingOptions _options;

        public NiemCtsMrt()
        {
        }

        public NiemCtsMrt(MrtConfig config, string path, TestingOptions options)
        {
            _config = config;
            _options = options;
            FileUnderTestPath = path;
            ConfigurationName = config.GetName();
        }

        public string FileUnderTestPath { get; set; }

        public string ConfigurationName { get; set; }

        public List<TestResult> Results { get; set; } = new List<TestResult>();

        public eOverallResult OverallResult => MrtResults.Overall(Results);

        /// <summary>
        /// Loads the file and runs the XPath checks. A file that cannot be read or is not well-formed
        /// gives one Critical result.
        /// </summary>
        public void Process()
        {
            Results.Clear();
            var document = new XmlDocument { XmlResolver = null };
            try
            {
                document.Load(FileUnderTestPath);
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException)
            {
                Results.Add(new TestResult(eTestResult.Critical, -1, string.Empty, "Parse",
                    $"The file could not be read as XML: {e.Message}"));
                return;
            }
            Results.AddRange(XmlChecks.Run(_config, document, _options));
        }

        public Report MakeReport(string path, string resultPath)
        {
            return new Report(path, resultPath, Results);
        }

        public string PrintResultsReport(bool errorsOnly)
        {
            return MrtResults.Print(FileUnderTestPath, ConfigurationName, Results, errorsOnly);
        }
    }
}
