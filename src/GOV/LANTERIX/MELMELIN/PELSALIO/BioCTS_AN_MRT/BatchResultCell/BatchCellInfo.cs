namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchResultCell
{
    /// <summary>What one cell of the batch grid holds: a result cell or the file's path cell.</summary>
    public abstract class BatchCellInfo
    {
        public string SourceFilePath { get; set; }
    }
}
