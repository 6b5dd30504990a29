namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics
{
    /// <summary>
    /// The value of each statistic is its number, which is also its row in the statistics grid.
    /// </summary>
    public enum eBatchStatType
    {
        FilesLoaded,
        FilesPassing,
        FilesFailing,
        TraditionalFilesLoaded,
        TraditionalFilesPassing,
        TraditionalFilesFailing,
        XmlFilesLoaded,
        XmlFilesPassing,
        XmlFilesFailing
    }
}
