using System.Collections.Generic;
using System.Linq;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields
{
    /// <summary>
    /// A field "T.NNN:value" of a tagged record, or one header item (or the data) of a binary record.
    /// </summary>
    public class TaggedField
    {
        /// <summary>The tag as read, so that a tag such as "2.05" is written back as it was.</summary>
        internal string Tag;

        public int RecordType { get; set; }

        public int FieldNumber { get; set; }

        /// <summary>"14.011"; a binary record's item also carries its mnemonic, e.g. "4.001 LEN".</summary>
        public string Name
        {
            get
            {
                var name = $"{RecordType}.{FieldNumber:000}";
                var mnemonic = RecordTypeInfo.BinaryMnemonic(RecordType, FieldNumber);
                return mnemonic == null ? name : name + " " + mnemonic;
            }
        }

        public List<SubField> SubFields { get; set; } = new List<SubField>();

        /// <summary>The whole field's text: items joined by US, subfields by RS.</summary>
        public string Value => string.Join(((char)RecordTypeInfo.RS).ToString(),
            SubFields.Select(s => string.Join(((char)RecordTypeInfo.US).ToString(), s.InformationItems.Select(i => i.Value))));

        internal IEnumerable<InformationItem> Items => SubFields.SelectMany(s => s.InformationItems);

        /// <summary>The tag to write: the one read while it still names this field, else "T.NNN".</summary>
        internal string TagText()
        {
            var parts = (Tag ?? string.Empty).Split('.');
            return parts.Length == 2 && int.TryParse(parts[0], out var t) && int.TryParse(parts[1], out var f)
                && t == RecordType && f == FieldNumber
                ? Tag
                : $"{RecordType}.{FieldNumber:000}";
        }

        /// <summary>Sets the field to one subfield holding one text item.</summary>
        internal void SetText(string text)
        {
            SubFields = new List<SubField> { new SubField() };
            SubFields[0].InformationItems.Add(new InformationItem { Value = text, ParentFieldNumber = FieldNumber });
        }
    }
}
