using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Transactions;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Cts;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts
{
    /// <summary>
    /// A traditional file tested against one configuration: the structural checks, then every
    /// table row of the configuration.
    /// </summary>
    public class TraditionalCtsMrt : TraditionalCts, ICtsMrt
    {
        private readonly MrtConfig _config;
        private readonly TestingOptions _options;

        /// <param name="readAndParseNow">Read and parse the file now; otherwise the transaction starts empty.</param>
        public TraditionalCtsMrt(MrtConfig config, string path, bool readAndParseNow, TestingOptions options)
        {
            _config = config;
            _options = options;
            if (readAndParseNow)
            {
                Load(path, new TraditionalTransactionMrt());
            }
            else
            {
                Transaction = new TraditionalTransactionMrt();
                FileUnderTestPath = path;
            }
        }

        /// <summary>The transaction under test (the same object as Transaction).</summary>
        public TraditionalTransactionMrt TransactionUnderTest => (TraditionalTransactionMrt)Transaction;

        public eOverallResult OverallResult => MrtResults.Overall(Results);

        /// <summary>Appends the structural checks' results and, when the file parsed, the table rows' results.</summary>
        public override void Test()
        {
            base.Test();
            if (Transaction.ParseError == null)
            {
                Results.AddRange(TraditionalChecks.Run(_config, Transaction, _options));
            }
        }

        public Report MakeReport(string path, string resultPath)
        {
            return new Report(path, resultPath, Results);
        }

        public string PrintResultsReport(bool errorsOnly)
        {
            return MrtResults.Print(FileUnderTestPath, _config.GetName(), Results, errorsOnly);
        }
    }
}
