namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchResultCell
{
    /// <summary>The path cell of a batch row.</summary>
    public class BatchFileCellInfo : BatchCellInfo
    {
        /// <summary>The file path: the grid shows it and the batch code reads the row's path from it.</summary>
        public override string ToString()
        {
            return SourceFilePath;
        }
    }
}
