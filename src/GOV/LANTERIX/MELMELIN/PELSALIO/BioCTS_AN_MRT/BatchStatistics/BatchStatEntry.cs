using System;
using System.Linq;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics
{
    /// <summary>
    /// Holds a statistic entry -- label and number
    /// </summary>
    public class BatchStatEntry
    {
        // Reference to a statistics label object
        private static readonly BatchStatLabels BatchStatLabels = new BatchStatLabels();
        // Reference to hold value
        private int iValue;
        // The label from the statistics
        public string Label {
            get {
                // Looked up on every read from the one shared label table, so the label follows
                // the current Type and is never stored.
                return BatchStatLabels.StatLabel(Type);
            }
        }
        /// <summary>
        /// A constructor for statistics entry
        /// </summary>
        /// <param name="type"> The type os a statistic </param>
        /// <param name="value"> The value of the statistic </param>
        public BatchStatEntry(eBatchStatType type, int value = 0)
        {
            Type = type;
            // An omitted value gives 0, the same state ClearValue leaves.
            StatValue = value;

        }
        /// <summary>
        /// Get/Set the value of the statistic
        /// </summary>
        public int StatValue {
            get => iValue;
            set => iValue = value;
        }
        // The type of the statistic, indicates the statistic number and label
        private eBatchStatType iType;
        /// <summary>
        /// Get/Set the type of the statistic, the value also indicates the statistic number
        /// </summary>
        public eBatchStatType Type {
            get => iType;
            // Only this class and derived classes can change the type after construction.
            protected set => iType = value;
        }
        /// <summary>
        /// The string to convert the class into
        /// </summary>
        /// <returns> Return the Statistic Value </returns>
        public override string ToString()
        {
            // Shows only the number; use Label for the text.
            return $"{StatValue}";
        }
        /// <summary>
        /// A method to clear the statistic
        /// </summary>
        public void ClearValue()
        {
            StatValue = 0;
        }
        /// <summary>
        /// Returns a copy of the statistic
        /// </summary>
        /// <returns></returns>
        public BatchStatEntry GetNew()
        {
            // The copy has its own value, so clearing or changing it leaves this entry untouched.
            return new BatchStatEntry(Type, StatValue);
        }
    }
}
