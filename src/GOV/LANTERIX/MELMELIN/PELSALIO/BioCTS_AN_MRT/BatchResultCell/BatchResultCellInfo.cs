using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchResultCell
{
    /// <summary>The result of one file against one configuration (one cell of the batch grid).</summary>
    public class BatchResultCellInfo : BatchCellInfo
    {
        public enum eTransactionType
        {
            Traditional,
            Xml
        }

        public eOverallResult OverallResult { get; set; }
        public string ConfigName { get; set; }
        public eTransactionType TransactionType { get; set; }
        public bool Tested { get; set; }
        public string ResultFilePath { get; set; }
        public string XmlResultFilePath { get; set; }
        public string ResultFolderPath { get; set; }
        public Report Report { get; set; }

        /// <summary>The same file, configuration and type, not tested: no result, report or result paths.</summary>
        public BatchResultCellInfo GetNewUntested()
        {
            return new BatchResultCellInfo
            {
                OverallResult = eOverallResult.N_SPECIFIED_TEST_NOT_COMPLETED,
                ConfigName = ConfigName,
                SourceFilePath = SourceFilePath,
                TransactionType = TransactionType
            };
        }

        /// <summary>What the grid shows: "Not Tested", "Pass", or "Fail" with the error and critical counts.</summary>
        public override string ToString()
        {
            if (!Tested) return "Not Tested";
            if (OverallResult == eOverallResult.Pass) return "Pass";
            return Report == null
                ? "Fail"
                : $"Fail ({Report.NumberOfErrorTests} errors, {Report.NumberOfCriticalTests} critical)";
        }
    }
}
