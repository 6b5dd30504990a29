using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts
{
    /// <summary>A file tested against one configuration (traditional or XML).</summary>
    public interface ICtsMrt
    {
        eOverallResult OverallResult { get; }

        Report MakeReport(string path, string resultPath);

        string PrintResultsReport(bool errorsOnly);
    }
}
