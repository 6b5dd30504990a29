/*
 * Selects which dimension IImage.GetFeature returns.
 */
namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations
{
    public enum eImageFeature
    {
        Width,
        Height
    }
}
