using GOV.LANTERIX.MELMELIN.PELSALIO.Library;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields
{
    /// <summary>
    /// An item of raw bytes (a binary record's header item or image data), shown as hex.
    /// </summary>
    public class BinaryInformationItem : InformationItem
    {
        public override string Value
        {
            get => DataString;
            set => Data = Hex.HexStringToByteArray(value);
        }

        public uint NumberOfExpectedBytesMin { get; set; }

        /// <summary>Null: no maximum.</summary>
        public uint? NumberOfExpectedBytesMax { get; set; }

        /// <summary>The item's name in messages, such as "4.006 HLL".</summary>
        public string TestTitle { get; set; }

        public string DataString => Hex.ByteArrayToHexString(Data);
    }
}
