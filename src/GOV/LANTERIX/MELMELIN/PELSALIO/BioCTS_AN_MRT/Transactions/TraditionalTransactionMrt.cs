using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Transactions
{
    /// <summary>
    /// The traditional transaction that a TraditionalCtsMrt tests against a configuration; its own
    /// type so that the XML output names it.
    /// </summary>
    public class TraditionalTransactionMrt : TraditionalTransaction
    {
    }
}
