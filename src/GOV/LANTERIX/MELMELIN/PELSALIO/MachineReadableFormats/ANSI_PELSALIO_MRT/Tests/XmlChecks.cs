using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests
{
    /// <summary>
    /// Checks an XML transaction through the rows' XPaths. A record row's XPath selects the record elements
    /// (counted against its limits); a field row's XPath is taken relative to each element of its record
    /// type (or the document when that type has no record XPath), each node found being one occurrence.
    /// Rows without an XPath are not checked.
    /// </summary>
    public static class XmlChecks
    {
        public static List<TestResult> Run(MrtConfig config, XmlDocument document, TestingOptions options)
        {
            options = options ?? new TestingOptions();
            var results = config.RecordRows.Where(r => r.XPath != null)
                .Select(row => RowChecks.RecordCount(row, document.SelectNodes(row.XPath).Count))
                .ToList();
            foreach (var row in config.FieldRows.Where(r => r.XPath != null && options.Includes(r.Level)))
            {
                var recordXPath = config.RecordRows.FirstOrDefault(r => r.RecordType == row.RecordType && r.XPath != null)?.XPath;
                var records = recordXPath == null
                    ? new List<XmlNode> { document }
                    : document.SelectNodes(recordXPath).Cast<XmlNode>().ToList();
                foreach (var record in records)
                {
                    var nodes = record.SelectNodes(row.XPath).Cast<XmlNode>().ToList();
                    var index = RecordIndex(record);
                    results.Add(nodes.Count == 0
                        ? RowChecks.Absent(row, index)
                        : RowChecks.Present(row, index, nodes.Count,
                            nodes.Select(n => new CheckedItem(n.InnerText, Encoding.UTF8.GetByteCount(n.InnerText)))));
                }
            }
            return results;
        }

        /// <summary>The record element's position among its parent's elements; -1 for the document.</summary>
        private static int RecordIndex(XmlNode record)
        {
            return record.ParentNode == null
                ? -1
                : record.ParentNode.ChildNodes.OfType<XmlElement>().ToList().IndexOf((XmlElement)record);
        }
    }
}
