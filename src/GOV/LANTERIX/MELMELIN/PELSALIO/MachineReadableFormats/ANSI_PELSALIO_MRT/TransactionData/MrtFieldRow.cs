using System.Collections.Generic;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData
{
    /// <summary>
    /// One requirement on a field. A limit that is null is not checked.
    /// </summary>
    public class MrtFieldRow
    {
        /// <summary>The table file's name.</summary>
        public string Table { get; set; }
        public int Line { get; set; }
        /// <summary>"table:line", the row's name in reports.</summary>
        public string Id => $"{Table}:{Line}";
        public int RecordType { get; set; }
        public int FieldNumber { get; set; }
        public string Mnemonic { get; set; }
        public string Name { get; set; }
        public bool Mandatory { get; set; }
        /// <summary>Subfield (repeat) count limits.</summary>
        public int? OccurrencesMin { get; set; }
        public int? OccurrencesMax { get; set; }
        /// <summary>N, A, AN, ANS, NS, H, U or B (binary: characters not checked).</summary>
        public string CharacterType { get; set; }
        /// <summary>Size of each information item, in bytes.</summary>
        public int? SizeMin { get; set; }
        public int? SizeMax { get; set; }
        /// <summary>The allowed values of each item; empty = any.</summary>
        public List<string> Values { get; set; } = new List<string>();
        public decimal? RangeMin { get; set; }
        public decimal? RangeMax { get; set; }
        /// <summary>Where the field sits in an XML transaction, relative to its record element; null = not checked on XML.</summary>
        public string XPath { get; set; }
        public eLevel Level { get; set; } = eLevel.LEVEL1;
    }
}
