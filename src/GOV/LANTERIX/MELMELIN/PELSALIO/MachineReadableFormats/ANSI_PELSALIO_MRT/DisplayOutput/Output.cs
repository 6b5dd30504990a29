using System;
using System.Xml.Serialization;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput
{
    /// <summary>
    /// The XmlSerializers for the batch test's XML output: one for XML tests, one for traditional
    /// transactions. This library cannot see the program's types, so each serializer is made for the
    /// type of the object handed in, once, and again only if a different type is handed in.
    /// </summary>
    public static class Output
    {
        private static Type _xmlType;
        private static Type _traditionalType;

        public static XmlSerializer Xml_XmlSeralizer { get; private set; }

        public static XmlSerializer Traditional_XmlSeralizer { get; private set; }

        /// <summary>Nothing happens for null or for the type the serializer was made for.</summary>
        public static void SetupXml_XmlSeralizerIfPossibleAndNecessary(object test)
        {
            if (test == null || test.GetType() == _xmlType) return;
            Xml_XmlSeralizer = new XmlSerializer(test.GetType());
            _xmlType = test.GetType();
        }

        /// <summary>Nothing happens for null or for the type the serializer was made for.</summary>
        public static void SetupTraditional_XmlSeralizerIfPossibleAndNecessary(object transaction)
        {
            if (transaction == null || transaction.GetType() == _traditionalType) return;
            Traditional_XmlSeralizer = new XmlSerializer(transaction.GetType());
            _traditionalType = transaction.GetType();
        }
    }
}
