using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults
{
    /// <summary>
    /// The result of one check: its severity, where it applies (record, field, requirement row)
    /// and what was found.
    /// </summary>
    public class TestResult
    {
        public TestResult()
        {
        }

        public TestResult(eTestResult result, int recordIndex, string field, string row, string text)
        {
            Result = result;
            RecordIndex = recordIndex;
            Field = field;
            Row = row;
            Text = text;
        }

        public eTestResult Result { get; set; }

        /// <summary>The record's position in the transaction; -1 for the whole transaction.</summary>
        public int RecordIndex { get; set; }

        /// <summary>The field, such as "1.003"; empty for a record or transaction check.</summary>
        public string Field { get; set; }

        /// <summary>The requirement row or structural check that gave this result.</summary>
        public string Row { get; set; }

        public string Text { get; set; }

        public override string ToString()
        {
            var where = RecordIndex < 0 ? "Transaction" : $"Record {RecordIndex + 1}";
            if (!string.IsNullOrEmpty(Field)) where += $", Field {Field}";
            return $"{Result}: {where} [{Row}] {Text}";
        }
    }
}
