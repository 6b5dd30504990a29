using System;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Exceptions
{
    /// <summary>
    /// Raised when a configuration or table file holds no root element (for example, an empty file).
    /// </summary>
    public class XmlDocumentMissingRootElementException : Exception
    {
        public XmlDocumentMissingRootElementException(string documentPath)
            : base("The XML document has no root element: " + documentPath)
        {
            Document = new MrtDocument(documentPath);
        }

        public MrtDocument Document { get; }
    }

    /// <summary>The file an exception is about.</summary>
    public class MrtDocument
    {
        public MrtDocument(string documentPath)
        {
            DocumentPath = documentPath;
        }

        public string DocumentPath { get; }
    }
}
