namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations
{
    /// <summary>
    /// The level of a requirement; level 2 checks run only when they are included.
    /// </summary>
    public enum eLevel
    {
        LEVEL1 = 1,
        LEVEL2 = 2
    }
}
