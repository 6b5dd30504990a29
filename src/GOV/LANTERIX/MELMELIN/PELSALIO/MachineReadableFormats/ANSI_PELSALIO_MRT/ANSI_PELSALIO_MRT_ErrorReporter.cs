/*
 * Builds the plain-text error report from the entries collected in the base class's log. An
 * optional header gives the configuration path, the UTC time of writing and the error count, and
 * then each entry follows on its own line.
 */
using System;
using System.Linq;
using System.Text;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Abstract;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT
{
    /// <summary>
    /// The errors of one configuration file and the tables it names.
    /// </summary>
    public class ANSI_PELSALIO_MRT_ErrorReporter : MrtErrorReporter_Abs
    {
        public ANSI_PELSALIO_MRT_ErrorReporter(string configurationFilePath)
        {
            ConfigurationFilePath = configurationFilePath;
        }

        public string ConfigurationFilePath { get; }

        public override string Report(bool includeHeader, bool sortByFile)
        {
            var text = new StringBuilder();
            if (includeHeader)
            {
                text.AppendLine("MRT configuration errors");
                text.AppendLine("Configuration file: " + ConfigurationFilePath);
                text.AppendLine("Written (UTC): " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
                text.AppendLine("Total errors: " + MrtExceptionLog.TotalMrtExceptions);
                text.AppendLine();
            }
            // OrderBy is stable, so errors within one file keep the order they were found in.
            // Without sorting, entries come in the order LogError added them.
            var entries = sortByFile
                ? MrtExceptionLog.Entries.OrderBy(e => e.File, StringComparer.OrdinalIgnoreCase).AsEnumerable()
                : MrtExceptionLog.Entries;
            foreach (var entry in entries)
            {
                text.AppendLine(entry.ToString());
            }
            return text.ToString();
        }
    }
}
