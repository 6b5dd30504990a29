/*
 * Counts one file's test results by severity and derives a pass or failure from those counts. The
 * counting constructor reads the sequence once and fills every counter. The empty constructor
 * leaves each count at zero and both paths null, and that still gives an OverallResult of Pass.
 */
using System.Collections.Generic;
using System.Linq;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes
{
    /// <summary>
    /// The counts of one file's results, by severity.
    /// </summary>
    public class Report
    {
        public Report()
        {
        }

        public Report(string filePath, string resultPath, IEnumerable<TestResult> results)
        {
            FilePath = filePath;
            ResultPath = resultPath;
            // Listed once so that the six counts below do not enumerate the input six times; a
            // null sequence throws here.
            var list = results.ToList();
            // For results using only the five named severities, the total equals the sum of the
            // five counts. For example, 3 Pass, 1 Warning and 1 Error give 5, and the one Error
            // makes OverallResult CONFORMANCE_TEST_FAILED.
            TotalNumberOfTests = list.Count;
            NumberOfPassingTests = list.Count(r => r.Result == eTestResult.Pass);
            NumberOfMessageTests = list.Count(r => r.Result == eTestResult.Message);
            NumberOfWarningTests = list.Count(r => r.Result == eTestResult.Warning);
            NumberOfErrorTests = list.Count(r => r.Result == eTestResult.Error);
            NumberOfCriticalTests = list.Count(r => r.Result == eTestResult.Critical);
        }

        public string FilePath { get; set; }
        public string ResultPath { get; set; }
        public int TotalNumberOfTests { get; set; }
        public int NumberOfPassingTests { get; set; }
        public int NumberOfMessageTests { get; set; }
        public int NumberOfWarningTests { get; set; }
        public int NumberOfErrorTests { get; set; }
        public int NumberOfCriticalTests { get; set; }

        /// <summary>Pass with no error and no critical result.</summary>
        public eOverallResult OverallResult =>
            NumberOfErrorTests + NumberOfCriticalTests == 0 ? eOverallResult.Pass : eOverallResult.CONFORMANCE_TEST_FAILED;
    }
}
