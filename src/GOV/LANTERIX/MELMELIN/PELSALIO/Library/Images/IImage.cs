using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Images
{
    /// <summary>
    /// Image bytes as stored in a record, with their format and size.
    /// </summary>
    public interface IImage
    {
        byte[] Data { get; }
        eImageFormat Format { get; }
        uint? GetFeature(eImageFeature feature);
    }
}
