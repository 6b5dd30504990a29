namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations
{
    /// <summary>
    /// The severity of one check's result; Critical means the file could not be parsed.
    /// </summary>
    public enum eTestResult
    {
        Pass,
        Message,
        Warning,
        Error,
        Critical
    }
}
