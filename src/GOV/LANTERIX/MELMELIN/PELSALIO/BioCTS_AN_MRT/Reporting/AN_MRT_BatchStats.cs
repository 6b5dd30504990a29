using System.Collections.Generic;
using System.Linq;
using System.Text;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Reporting
{
    /// <summary>The results of one batch run, for the batch summary file.</summary>
    public class AN_MRT_BatchStats
    {
        private readonly List<(string ConfigName, string Path, bool IsXml, eOverallResult Result)> _entries =
            new List<(string, string, bool, eOverallResult)>();

        /// <summary>Records the result of one file tested against one configuration.</summary>
        public void AddReport(string configName, ICtsMrt test, string path, bool isXml)
        {
            _entries.Add((configName, path, isXml, test.OverallResult));
        }

        /// <summary>Per configuration, in the order first reported: files tested, passing, failing, then each file's result.</summary>
        public string ReportSummary()
        {
            var text = new StringBuilder();
            foreach (var config in _entries.GroupBy(e => e.ConfigName))
            {
                var passing = config.Count(e => e.Result == eOverallResult.Pass);
                text.AppendLine($"Configuration: {config.Key}");
                text.AppendLine($"Files tested: {config.Count()}, Passing: {passing}, Failing: {config.Count() - passing}");
                foreach (var entry in config)
                {
                    text.AppendLine($"  {MrtResults.Text(entry.Result)} ({(entry.IsXml ? "XML" : "Traditional")}): {entry.Path}");
                }
                text.AppendLine();
            }
            return text.ToString();
        }
    }
}
