using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Abstract;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Exceptions;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT
{
    /// <summary>
    /// Loads a configuration or table file and reads its attributes, logging each fault with its place.
    /// </summary>
    internal class MrtXmlFile
    {
        private readonly MrtErrorReporter_Abs _reporter;

        private MrtXmlFile(string path, MrtErrorReporter_Abs reporter)
        {
            Path = path;
            _reporter = reporter;
        }

        public string Path { get; }
        public XDocument Document { get; private set; }
        public int ErrorCount { get; private set; }

        /// <summary>
        /// Null (and the fault logged) for a missing or malformed file.
        /// A file with no root element raises XmlDocumentMissingRootElementException.
        /// </summary>
        public static MrtXmlFile Load(string path, MrtErrorReporter_Abs reporter)
        {
            var file = new MrtXmlFile(path, reporter);
            if (!File.Exists(path))
            {
                file.Error(null, "missing file");
                return null;
            }
            try
            {
                using (var reader = XmlReader.Create(path, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment }))
                {
                    var hasRoot = false;
                    while (!hasRoot && reader.Read())
                    {
                        hasRoot = reader.NodeType == XmlNodeType.Element;
                    }
                    if (!hasRoot)
                    {
                        throw new XmlDocumentMissingRootElementException(path);
                    }
                }
                file.Document = XDocument.Load(path, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                file.Error($"line {ex.LineNumber}", "not well-formed XML: " + ex.Message);
                return null;
            }
            return file;
        }

        public void Error(string place, string message)
        {
            ErrorCount++;
            _reporter.LogError(Path, place, message);
        }

        public static int LineOf(XObject node) => ((IXmlLineInfo)node).LineNumber;

        public void ErrorAt(XElement element, string attribute, string message)
        {
            Error($"line {LineOf(element)}" + (attribute == null ? "" : $", {attribute}"), message);
        }

        /// <summary>Logs every attribute whose name is not in <paramref name="known"/>.</summary>
        public void CheckAttributeNames(XElement element, params string[] known)
        {
            foreach (var attribute in element.Attributes().Where(a => !known.Contains(a.Name.LocalName)))
            {
                ErrorAt(element, attribute.Name.LocalName, "unknown attribute");
            }
        }

        public string Text(XElement element, string name, bool required = false)
        {
            var value = (string)element.Attribute(name);
            if (string.IsNullOrWhiteSpace(value))
            {
                if (required)
                {
                    ErrorAt(element, name, "bad value: a value is required");
                }
                return null;
            }
            return value.Trim();
        }

        public int? Int(XElement element, string name, bool required = false)
        {
            var text = Text(element, name, required);
            if (text == null)
            {
                return null;
            }
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value))
            {
                return value;
            }
            ErrorAt(element, name, $"bad value '{text}': not a whole number");
            return null;
        }

        public decimal? Decimal(XElement element, string name)
        {
            var text = Text(element, name);
            if (text == null)
            {
                return null;
            }
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value))
            {
                return value;
            }
            ErrorAt(element, name, $"bad value '{text}': not a number");
            return null;
        }

        public bool Bool(XElement element, string name)
        {
            var text = Text(element, name);
            if (text == null)
            {
                return false;
            }
            if (text == "true" || text == "false")
            {
                return text == "true";
            }
            ErrorAt(element, name, $"bad value '{text}': not true or false");
            return false;
        }

        /// <summary>Logs a minimum above its maximum.</summary>
        public void MinNotAboveMax<T>(XElement element, string minName, T? min, string maxName, T? max) where T : struct, IComparable<T>
        {
            if (min.HasValue && max.HasValue && min.Value.CompareTo(max.Value) > 0)
            {
                ErrorAt(element, minName, $"minimum above maximum: {minName} {min} > {maxName} {max}");
            }
        }
    }
}
