using System.IO;
using System.Reflection;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Reporting
{
    /// <summary>The names of the results folder and of the summary files inside a batch run's folder.</summary>
    public class BioCTS_AN_MRT_RecommendedNames
    {
        /// <summary>The folder made in the chosen output directory, e.g. "BioCTS_AN_MRT Conformance Results".</summary>
        public string ConformanceResultsOutputDirectoryName(Assembly assembly)
        {
            return $"{assembly.GetName().Name} Conformance Results";
        }

        /// <summary>The summary folder of a batch run's results folder.</summary>
        public string ConformanceSummaryDirectory(string dir)
        {
            return Path.Combine(dir, "Summary");
        }

        public string ConformanceBatchSummaryFilePath(string dir)
        {
            return Path.Combine(ConformanceSummaryDirectory(dir), "Batch Summary.txt");
        }

        /// <summary>The summary of one file's results over all configurations.</summary>
        public string ConformanceSingleFileSummaryFilePath(string resultsDir, string path)
        {
            return Path.Combine(ConformanceSummaryDirectory(resultsDir), $"{Path.GetFileName(path)} Summary.txt");
        }
    }
}
