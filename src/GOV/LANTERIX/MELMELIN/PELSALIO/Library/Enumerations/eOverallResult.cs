namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations
{
    /// <summary>
    /// The overall result of one file tested against one configuration.
    /// </summary>
    public enum eOverallResult
    {
        Pass,
        // A test starts out successful; it is the same value as Pass.
        CONFORMANCE_TEST_SUCCESSFUL = Pass,
        CONFORMANCE_TEST_FAILED,
        N_SPECIFIED_TEST_NOT_COMPLETED
    }
}
