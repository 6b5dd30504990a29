/*
 * Reads one table file into lists of record rows and field rows. Read loads the XML through
 * MrtXmlFile, then walks the root's direct child elements in document order. Each Record or Field
 * element becomes a row, and any other element is logged. A table with faults is still returned
 * with every row that could be built, so callers must look at HasErrors. Only a file that cannot
 * be loaded gives null. Each row keeps the table's file name and its element's line, which
 * together form its Id in reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Abstract;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData
{
    /// <summary>
    /// One table file: &lt;MrtTable&gt; holding &lt;Record&gt; and &lt;Field&gt; rows (attributes as the row properties).
    /// </summary>
    public class MrtTable
    {
        /// <summary>
        /// The codes RowChecks knows: N to H are checked character by character, and U and B fall
        /// to its accept-all default.
        /// </summary>
        public static readonly string[] CharacterTypes = { "N", "A", "AN", "ANS", "NS", "H", "U", "B" };

        /// <summary>
        /// The names handed to CheckAttributeNames for each Field element. They match the
        /// attributes ReadFieldRow reads, so an attribute added there belongs here too.
        /// </summary>
        private static readonly string[] FieldAttributes =
        {
            "RecordType", "FieldNumber", "Mnemonic", "Name", "Mandatory", "OccurrencesMin", "OccurrencesMax",
            "CharacterType", "SizeMin", "SizeMax", "Values", "RangeMin", "RangeMax", "XPath", "Level"
        };

        public string Path { get; private set; }
        public List<MrtFieldRow> FieldRows { get; } = new List<MrtFieldRow>();
        public List<MrtRecordRow> RecordRows { get; } = new List<MrtRecordRow>();
        public bool HasErrors { get; private set; }

        /// <summary>Reads a table file, logging its faults; null when the file cannot be read at all.</summary>
        public static MrtTable Read(string path, MrtErrorReporter_Abs reporter)
        {
            var file = MrtXmlFile.Load(path, reporter);
            if (file == null)
            {
                return null;
            }
            var table = new MrtTable { Path = path };
            var tableName = System.IO.Path.GetFileName(path);
            var root = file.Document.Root;
            // A wrong root name is logged, but its children are still read as rows.
            if (root.Name.LocalName != "MrtTable")
            {
                file.ErrorAt(root, null, $"bad value: root element '{root.Name.LocalName}' is not MrtTable");
            }
            foreach (var element in root.Elements())
            {
                if (element.Name.LocalName == "Record")
                {
                    table.RecordRows.Add(ReadRecordRow(file, element, tableName));
                }
                else if (element.Name.LocalName == "Field")
                {
                    table.FieldRows.Add(ReadFieldRow(file, element, tableName));
                }
                else
                {
                    // Unknown elements are logged and skipped, so a misspelt "Feild" row is lost
                    // from the table but counted in HasErrors.
                    file.ErrorAt(element, null, $"bad value: unknown row element '{element.Name.LocalName}'");
                }
            }
            // Set from the file's error count once every row has been read, so it covers root,
            // element and attribute faults alike.
            table.HasErrors = file.ErrorCount > 0;
            return table;
        }

        /// <summary>
        /// Compile only checks syntax. A bad expression is logged and replaced by null, so the row
        /// is skipped on XML instead of throwing later in SelectNodes. A missing attribute returns
        /// null without an error.
        /// </summary>
        private static string CheckedXPath(MrtXmlFile file, XElement e)
        {
            var xpath = file.Text(e, "XPath");
            try
            {
                if (xpath != null)
                {
                    XPathExpression.Compile(xpath);
                }
                return xpath;
            }
            catch (XPathException ex)
            {
                file.ErrorAt(e, "XPath", $"bad value '{xpath}': {ex.Message}");
                return null;
            }
        }

        private static MrtRecordRow ReadRecordRow(MrtXmlFile file, XElement e, string tableName)
        {
            file.CheckAttributeNames(e, "RecordType", "Min", "Max", "XPath");
            var row = new MrtRecordRow
            {
                Table = tableName,
                Line = MrtXmlFile.LineOf(e),
                RecordType = file.Int(e, "RecordType", true) ?? 0,
                Min = file.Int(e, "Min"),
                Max = file.Int(e, "Max"),
                XPath = CheckedXPath(file, e)
            };
            // Checked only after both limits are parsed, so either value may be null here.
            file.MinNotAboveMax(e, "Min", row.Min, "Max", row.Max);
            return row;
        }

        private static MrtFieldRow ReadFieldRow(MrtXmlFile file, XElement e, string tableName)
        {
            file.CheckAttributeNames(e, FieldAttributes);
            var row = new MrtFieldRow
            {
                Table = tableName,
                Line = MrtXmlFile.LineOf(e),
                RecordType = file.Int(e, "RecordType", true) ?? 0,
                FieldNumber = file.Int(e, "FieldNumber", true) ?? 0,
                Mnemonic = file.Text(e, "Mnemonic"),
                Name = file.Text(e, "Name"),
                Mandatory = file.Bool(e, "Mandatory"),
                OccurrencesMin = file.Int(e, "OccurrencesMin"),
                OccurrencesMax = file.Int(e, "OccurrencesMax"),
                CharacterType = file.Text(e, "CharacterType"),
                SizeMin = file.Int(e, "SizeMin"),
                SizeMax = file.Int(e, "SizeMax"),
                RangeMin = file.Decimal(e, "RangeMin"),
                RangeMax = file.Decimal(e, "RangeMax"),
                XPath = CheckedXPath(file, e)
            };
            // Without this attribute the list stays empty, meaning any value. "CRM | CPDR" becomes
            // ["CRM","CPDR"], and "A||B" keeps an empty entry, which then counts as an allowed
            // value.
            var values = file.Text(e, "Values");
            if (values != null)
            {
                row.Values = values.Split('|').Select(v => v.Trim()).ToList();
            }
            // The unknown code is logged but kept on the row.
            if (row.CharacterType != null && !CharacterTypes.Contains(row.CharacterType))
            {
                file.ErrorAt(e, "CharacterType", $"bad value '{row.CharacterType}': not one of {string.Join(", ", CharacterTypes)}");
            }
            var level = file.Int(e, "Level");
            // An undefined level is logged and the row keeps its default LEVEL1. An absent
            // attribute also leaves LEVEL1.
            if (level.HasValue && !Enum.IsDefined(typeof(eLevel), level.Value))
            {
                file.ErrorAt(e, "Level", $"bad value '{level}': not 1 or 2");
            }
            else if (level.HasValue)
            {
                row.Level = (eLevel)level.Value;
            }
            // Each pair is compared after all attributes are parsed, so the row is complete even
            // when these report errors.
            file.MinNotAboveMax(e, "OccurrencesMin", row.OccurrencesMin, "OccurrencesMax", row.OccurrencesMax);
            file.MinNotAboveMax(e, "SizeMin", row.SizeMin, "SizeMax", row.SizeMax);
            file.MinNotAboveMax(e, "RangeMin", row.RangeMin, "RangeMax", row.RangeMax);
            return row;
        }
    }
}
