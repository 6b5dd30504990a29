using System.Collections.Generic;
using System.Linq;
using System.Text;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts
{
    /// <summary>The overall result and the results text, shared by TraditionalCtsMrt and NiemCtsMrt.</summary>
    internal static class MrtResults
    {
        /// <summary>Not completed while there is no result; else Pass with no error and no critical result.</summary>
        public static eOverallResult Overall(List<TestResult> results)
        {
            return results.Count == 0
                ? eOverallResult.N_SPECIFIED_TEST_NOT_COMPLETED
                : new Report(null, null, results).OverallResult;
        }

        /// <summary>The overall result's name; Pass and CONFORMANCE_TEST_SUCCESSFUL are one value, shown as Pass.</summary>
        public static string Text(eOverallResult result)
        {
            return result == eOverallResult.Pass ? "Pass" : result.ToString();
        }

        /// <summary>File, configuration, overall result, counts, then one line per result (Pass left out when errorsOnly).</summary>
        public static string Print(string path, string configName, List<TestResult> results, bool errorsOnly)
        {
            var report = new Report(path, null, results);
            var text = new StringBuilder();
            text.AppendLine($"File: {path}");
            text.AppendLine($"Configuration: {configName}");
            text.AppendLine($"Overall Result: {Text(Overall(results))}");
            text.AppendLine($"Tests: {report.TotalNumberOfTests}, Pass: {report.NumberOfPassingTests}, " +
                            $"Message: {report.NumberOfMessageTests}, Warning: {report.NumberOfWarningTests}, " +
                            $"Error: {report.NumberOfErrorTests}, Critical: {report.NumberOfCriticalTests}");
            if (errorsOnly)
            {
                text.AppendLine("(passing results left out)");
            }
            text.AppendLine();
            foreach (var result in results.Where(r => !errorsOnly || r.Result != eTestResult.Pass))
            {
                text.AppendLine(result.ToString());
            }
            return text.ToString();
        }
    }
}
