/*
 * Turns a configuration file into MrtConfig objects. MrtXmlFile loads the XML and logs each fault
 * into ErrorReporter. ParseTables then walks each Configuration element and its Table elements,
 * resolves each table path, and reads each table through a cache keyed by full path, ignoring
 * case. A status message is sent through StatusUpdatedEvent as each step begins. ParseTables
 * clears MrtConfigs and the cache at its start, but errors from earlier calls stay in
 * ErrorReporter's log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.XmlConfigurations;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Output.Status;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Reporting;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT
{
    /// <summary>
    /// Reads a configuration file (&lt;Configurations&gt; of &lt;Configuration Name="…"&gt; holding
    /// &lt;Table File="…"/&gt;) and the table files it names into MrtConfigs; faults go to ErrorReporter.
    /// </summary>
    public class ANSI_PELSALIO_MRT_Reader
    {
        private readonly bool _tablePathsRelativeToConfigurationFile;
        /// <summary>
        /// Keys are the full paths from ResolveTablePath, compared ignoring case. Two
        /// configurations that name the same file, even in a different relative form, share one
        /// MrtTable.
        /// </summary>
        private readonly Dictionary<string, MrtTable> _tables = new Dictionary<string, MrtTable>(StringComparer.OrdinalIgnoreCase);

        /// <param name="tablePathsRelativeToConfigurationFile">Table paths are taken from the configuration
        /// file's folder (otherwise from the current folder).</param>
        public ANSI_PELSALIO_MRT_Reader(string configPath, bool tablePathsRelativeToConfigurationFile)
        {
            ConfigurationFilePath = configPath;
            _tablePathsRelativeToConfigurationFile = tablePathsRelativeToConfigurationFile;
            ErrorReporter = new ANSI_PELSALIO_MRT_ErrorReporter(configPath);
            AnsiPelsalioMrtSummaryReporter = new AnsiPelsalioMrtSummaryReporter(this);
        }

        public event StatusUpdatedEventHandler StatusUpdatedEvent;

        public string ConfigurationFilePath { get; }
        public ANSI_PELSALIO_MRT_ErrorReporter ErrorReporter { get; }
        public AnsiPelsalioMrtSummaryReporter AnsiPelsalioMrtSummaryReporter { get; }
        public List<MrtConfig> MrtConfigs { get; } = new List<MrtConfig>();

        /// <summary>
        /// Reads the configuration file and every table it names, and builds MrtConfigs.
        /// A file with no root element raises XmlDocumentMissingRootElementException.
        /// </summary>
        /// <param name="leaveOutConfigurationsWithErrors">A configuration whose element or tables hold an
        /// error is not put in MrtConfigs.</param>
        public void ParseTables(bool leaveOutConfigurationsWithErrors)
        {
            // Clearing the cache makes a repeat call read every table from disk again and log its
            // errors again.
            MrtConfigs.Clear();
            _tables.Clear();
            Status("Reading configuration file: " + ConfigurationFilePath);
            // Load logs a missing or malformed file and returns null.
            // XmlDocumentMissingRootElementException is not caught here, so it leaves ParseTables.
            var file = MrtXmlFile.Load(ConfigurationFilePath, ErrorReporter);
            if (file == null)
            {
                Status("Configuration file could not be read");
                return;
            }
            var root = file.Document.Root;
            // A wrong root name is logged but its children are still read. The error is logged
            // before any errorsBefore snapshot, so it leaves no configuration out.
            if (root.Name.LocalName != "Configurations")
            {
                file.ErrorAt(root, null, $"bad value: root element '{root.Name.LocalName}' is not Configurations");
            }
            // The second set catches names that differ only in characters ToElementName replaces.
            // "A B" and "A-B" both become "A_B", so the second is reported as a duplicate.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var elementNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var element in root.Elements())
            {
                // Only errors logged in this file while this configuration is processed count
                // against it. Faults inside table files are tracked through tableErrors instead.
                var errorsBefore = file.ErrorCount;
                if (element.Name.LocalName != "Configuration")
                {
                    file.ErrorAt(element, null, $"bad value: unknown element '{element.Name.LocalName}'");
                    continue;
                }
                file.CheckAttributeNames(element, "Name");
                var settings = new GenericConfigSettings { Name = file.Text(element, "Name", true) };
                // Text has already logged the missing Name, and the configuration is skipped even
                // when leaveOutConfigurationsWithErrors is false.
                if (settings.Name == null)
                {
                    continue;
                }
                if (!names.Add(settings.Name) || !elementNames.Add(MrtConfig.ToElementName(settings.Name, "_")))
                {
                    file.ErrorAt(element, "Name", $"duplicate configuration name '{settings.Name}'");
                    continue;
                }
                Status("Building configuration: " + settings.Name);
                var tables = new List<MrtTable>();
                var tableErrors = false;
                foreach (var tableElement in element.Elements())
                {
                    if (tableElement.Name.LocalName != "Table")
                    {
                        file.ErrorAt(tableElement, null, $"bad value: unknown element '{tableElement.Name.LocalName}'");
                        continue;
                    }
                    file.CheckAttributeNames(tableElement, "File");
                    var tablePath = file.Text(tableElement, "File", true);
                    if (tablePath == null)
                    {
                        continue;
                    }
                    // An absolute File value makes Path.Combine ignore the folder, so the
                    // relative-path setting applies only to relative values.
                    tablePath = ResolveTablePath(tablePath);
                    // The path is added before the existence check. A missing file still counts as
                    // named, so the "names no table" error is not raised for it.
                    settings.TableFiles.Add(tablePath);
                    if (!File.Exists(tablePath))
                    {
                        file.ErrorAt(tableElement, "File", "missing file: " + tablePath);
                        continue;
                    }
                    // A table that was cached with errors marks every configuration that names it,
                    // though its errors are logged once.
                    var table = ReadTable(tablePath);
                    if (table == null || table.HasErrors)
                    {
                        tableErrors = true;
                    }
                    else
                    {
                        tables.Add(table);
                    }
                }
                if (settings.TableFiles.Count == 0)
                {
                    file.ErrorAt(element, null, $"bad value: configuration '{settings.Name}' names no table");
                }
                // When errors are not left out, a configuration is added even if some of its
                // tables were missing or faulty; those tables are simply absent from its rows.
                if (!leaveOutConfigurationsWithErrors || (file.ErrorCount == errorsBefore && !tableErrors))
                {
                    MrtConfigs.Add(new MrtConfig(new GenericConfig { Settings = settings }, tables));
                }
            }
            // The error total covers the whole log, including table files and earlier calls.
            Status($"Configurations loaded: {MrtConfigs.Count}, errors: {ErrorReporter.MrtExceptionLog.TotalMrtExceptions}");
        }

        private string ResolveTablePath(string tablePath)
        {
            // For example, a configuration in folder /data/cfg with File="../tables/a.xml"
            // resolves to /data/tables/a.xml; GetFullPath removes the "..".
            var folder = _tablePathsRelativeToConfigurationFile
                ? Path.GetDirectoryName(Path.GetFullPath(ConfigurationFilePath))
                : Directory.GetCurrentDirectory();
            return Path.GetFullPath(Path.Combine(folder, tablePath));
        }

        /// <summary>Each table file is read (and its faults logged) once, however many configurations name it.</summary>
        private MrtTable ReadTable(string path)
        {
            // A null result is stored too, so a table that could not be read is not tried again
            // during this call.
            if (!_tables.TryGetValue(path, out var table))
            {
                Status("Reading table: " + path);
                table = MrtTable.Read(path, ErrorReporter);
                _tables[path] = table;
            }
            return table;
        }

        private void Status(string text)
        {
            // With no subscriber, the message is dropped.
            StatusUpdatedEvent?.Invoke(text);
        }
    }
}
