/*
 * Holds a record's image bytes together with the format and size that TraditionalRecord.GetImage
 * worked out from the record's fields, and answers width and height requests from those stored
 * values.
 */
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Images;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records
{
    /// <summary>A record's image data with the format and size its fields give.</summary>
    internal class RecordImage : IImage
    {
        private readonly uint? _width, _height;

        public RecordImage(byte[] data, eImageFormat format, uint? width, uint? height)
        {
            Data = data;
            Format = format;
            _width = width;
            _height = height;
        }

        public byte[] Data { get; }

        public eImageFormat Format { get; }

        /// <summary>
        /// Any feature other than Width returns the height.
        /// </summary>
        public uint? GetFeature(eImageFeature feature) => feature == eImageFeature.Width ? _width : _height;
    }
}
