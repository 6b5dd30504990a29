namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData
{
    /// <summary>
    /// How many records of a type a transaction may hold. A limit that is null is not checked.
    /// </summary>
    public class MrtRecordRow
    {
        public string Table { get; set; }
        public int Line { get; set; }
        public string Id => $"{Table}:{Line}";
        public int RecordType { get; set; }
        public int? Min { get; set; }
        public int? Max { get; set; }
        /// <summary>Selects the record elements in an XML transaction; may be null.</summary>
        public string XPath { get; set; }
    }
}
