namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Output.Status
{
    /// <summary>Receives one status line per step while the configuration is read.</summary>
    public delegate void StatusUpdatedEventHandler(string status);
}
