using System.Text;
using System.Xml.Serialization;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields
{
    /// <summary>
    /// One information item: its bytes, shown as text.
    /// </summary>
    [XmlInclude(typeof(BinaryInformationItem))]
    public class InformationItem
    {
        /// <summary>The item's bytes read as UTF-8 text; setting it stores the text's UTF-8 bytes.</summary>
        public virtual string Value
        {
            get => Data == null ? string.Empty : Encoding.UTF8.GetString(Data);
            set => Data = Encoding.UTF8.GetBytes(value ?? string.Empty);
        }

        public byte[] Data { get; set; } = new byte[0];

        /// <summary>The number of the field holding this item; 999 for image data.</summary>
        public int ParentFieldNumber { get; set; }
    }
}
