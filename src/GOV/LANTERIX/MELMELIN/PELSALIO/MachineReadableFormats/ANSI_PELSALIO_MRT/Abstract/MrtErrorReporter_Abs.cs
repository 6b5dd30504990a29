namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Abstract
{
    /// <summary>
    /// Collects the errors found while a configuration and its tables are read.
    /// </summary>
    public abstract class MrtErrorReporter_Abs
    {
        public MrtExceptionLog MrtExceptionLog { get; } = new MrtExceptionLog();

        public void LogError(string file, string place, string message)
        {
            MrtExceptionLog.Entries.Add(new MrtExceptionEntry(file, place, message));
        }

        /// <summary>The report text that FileOutput.WriteAnMrtErrorReport writes.</summary>
        public abstract string Report(bool includeHeader, bool sortByFile);
    }
}
