using System.Collections.Generic;
using System.Linq;
using System.Text;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.XmlConfigurations;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT
{
    /// <summary>
    /// One configuration: its name and the rows of all the tables it combines.
    /// </summary>
    public class MrtConfig
    {
        internal MrtConfig(GenericConfig genericConfig, List<MrtTable> tables)
        {
            GenericConfig = genericConfig;
            Tables = tables;
            FieldRows = tables.SelectMany(t => t.FieldRows).ToList();
            RecordRows = tables.SelectMany(t => t.RecordRows).ToList();
        }

        public GenericConfig GenericConfig { get; }
        public List<MrtFieldRow> FieldRows { get; }
        public List<MrtRecordRow> RecordRows { get; }
        internal List<MrtTable> Tables { get; }

        /// <summary>Equal to GetName(true): the name as a WPF element name.</summary>
        public string SerialNumber => GetName(true);

        /// <summary>
        /// The configuration's name (the batch column name). With <paramref name="validElementName"/>, a valid
        /// WPF element name: each character that is not a letter, digit or underscore becomes
        /// <paramref name="invalidCharacterReplacement"/> ("_" when null), and a name not starting with a letter
        /// or underscore gets a leading underscore. A name that is already valid comes back unchanged.
        /// </summary>
        public string GetName(bool validElementName = false, string invalidCharacterReplacement = null)
        {
            var name = GenericConfig.Settings.Name ?? "";
            return validElementName ? ToElementName(name, invalidCharacterReplacement ?? "_") : name;
        }

        internal static string ToElementName(string name, string replacement)
        {
            var text = new StringBuilder();
            foreach (var c in name)
            {
                if (char.IsLetterOrDigit(c) || c == '_')
                {
                    text.Append(c);
                }
                else
                {
                    text.Append(replacement);
                }
            }
            if (text.Length == 0 || !(char.IsLetter(text[0]) || text[0] == '_'))
            {
                text.Insert(0, '_');
            }
            return text.ToString();
        }

        public override string ToString() => GetName();
    }
}
