using System;
using System.Collections.Generic;
using System.Linq;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics
{
    /// <summary>
    /// The batch statistics of one configuration: one entry for every statistic.
    /// </summary>
    public class BatchStats
    {
        private static readonly eBatchStatType[] LoadedTypes =
        {
            eBatchStatType.FilesLoaded, eBatchStatType.TraditionalFilesLoaded, eBatchStatType.XmlFilesLoaded
        };

        public BatchStats(string configName)
        {
            ConfigName = configName;
            Stats = Enum.GetValues(typeof(eBatchStatType)).Cast<eBatchStatType>()
                .ToDictionary(t => t, t => new BatchStatEntry(t));
        }

        public string ConfigName { get; }

        public Dictionary<eBatchStatType, BatchStatEntry> Stats { get; }

        public void ClearAllStats()
        {
            foreach (var entry in Stats.Values) entry.ClearValue();
        }

        /// <summary>
        /// Clears the passing and failing counts; the files-loaded counts stay.
        /// </summary>
        public void ClearTestResultStats()
        {
            foreach (var entry in Stats.Values.Where(e => !LoadedTypes.Contains(e.Type))) entry.ClearValue();
        }
    }
}
