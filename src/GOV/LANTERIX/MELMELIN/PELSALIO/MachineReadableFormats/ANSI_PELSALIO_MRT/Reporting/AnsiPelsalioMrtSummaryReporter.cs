/*
 * Builds a plain-text summary from a reader. The header gives the configuration file path, the
 * current UTC time, the number of configurations and the number of logged errors. Each
 * configuration then gets its record and field row counts, followed by one indented line per table
 * it combines. The reader is only read, never changed, so each call reflects what the reader holds
 * at that moment.
 */
using System;
using System.Text;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Reporting
{
    /// <summary>
    /// A text summary of the configurations a reader built and the tables each combines.
    /// </summary>
    public class AnsiPelsalioMrtSummaryReporter
    {
        private readonly ANSI_PELSALIO_MRT_Reader _reader;

        public AnsiPelsalioMrtSummaryReporter(ANSI_PELSALIO_MRT_Reader reader)
        {
            _reader = reader;
        }

        public string Summary()
        {
            var text = new StringBuilder();
            text.AppendLine("MRT configuration summary");
            text.AppendLine("Configuration file: " + _reader.ConfigurationFilePath);
            // The time is the moment Summary runs, not when the reader parsed anything, so two
            // summaries of the same reader differ on this line.
            text.AppendLine("Written (UTC): " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"));
            text.AppendLine($"Configurations: {_reader.MrtConfigs.Count}, errors: {_reader.ErrorReporter.MrtExceptionLog.TotalMrtExceptions}");
            foreach (var config in _reader.MrtConfigs)
            {
                text.AppendLine();
                text.AppendLine($"Configuration {config.GetName()}: {config.RecordRows.Count} record rows, {config.FieldRows.Count} field rows");
                foreach (var table in config.Tables)
                {
                    text.AppendLine($"  Table {table.Path}: {table.RecordRows.Count} record rows, {table.FieldRows.Count} field rows");
                }
            }
            return text.ToString();
        }
    }
}
