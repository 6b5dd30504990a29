using System;
using System.Collections.Generic;
using System.Linq;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics
{
    /// <summary>
    /// The label of each statistic.
    /// </summary>
    public class BatchStatLabels
    {
        /// <summary>
        /// Every eBatchStatType value needs an entry here; a missing one makes StatLabel, and so
        /// AllStatLabels, throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<eBatchStatType, string> Labels = new Dictionary<eBatchStatType, string>
        {
            { eBatchStatType.FilesLoaded, "Files Loaded" },
            { eBatchStatType.FilesPassing, "Files Passing" },
            { eBatchStatType.FilesFailing, "Files Failing" },
            { eBatchStatType.TraditionalFilesLoaded, "Traditional Files Loaded" },
            { eBatchStatType.TraditionalFilesPassing, "Traditional Files Passing" },
            { eBatchStatType.TraditionalFilesFailing, "Traditional Files Failing" },
            { eBatchStatType.XmlFilesLoaded, "XML Files Loaded" },
            { eBatchStatType.XmlFilesPassing, "XML Files Passing" },
            { eBatchStatType.XmlFilesFailing, "XML Files Failing" }
        };

        public string StatLabel(eBatchStatType type)
        {
            return Labels[type];
        }

        /// <summary>
        /// In the order of the statistic numbers, which is the row order of the statistics grid.
        /// </summary>
        public IEnumerable<string> AllStatLabels()
        {
            // Sorting by the int value fixes the row order whatever order the members are declared
            // in. The query is lazy and runs each time it is enumerated.
            return Enum.GetValues(typeof(eBatchStatType)).Cast<eBatchStatType>().OrderBy(t => (int)t).Select(StatLabel);
        }
    }
}
