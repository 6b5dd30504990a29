namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations
{
    /// <summary>
    /// The compression of an image; the names double as file extensions.
    /// </summary>
    public enum eImageFormat
    {
        Unknown,
        Raw,
        Wsq,
        Jpg,
        Jp2,
        Jp2L,
        Png
    }
}
