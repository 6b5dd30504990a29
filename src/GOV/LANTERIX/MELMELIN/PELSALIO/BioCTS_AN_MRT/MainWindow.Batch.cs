/*
 * Runs the batch tab of the main window. Four methods put the batch buttons into a preload,
 * untested, testing or post-test state. Rows are built in a DataTable held by _batchInstance,
 * which has one file-path column (found by GetPathIdx) and one result-cell column per selected
 * configuration. ProcessFile runs every configuration against one file on the batch background
 * worker, writes text, XML and summary output, and replaces each cell with its tested result. The
 * per-configuration BatchStats and the _dtStats grid are reset and refilled from that table.
 * InitializeBatch assigns the UiElements references and worker handlers that the other methods
 * read, so it has to run before them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchResultCell;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Reporting;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput;
using System.Windows.Media;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    public partial class MainWindow
    {
        #region UI Control Methods

        /// <summary>
        /// Post-test state: every batch button except Stop is enabled, so files can be added,
        /// removed or retested and results searched or cleared.
        /// </summary>
        private void Batch_Buttons_Loaded_PostTest()
        {
            // These elements should only be enabled after a batch file has been loaded/tested
            UI.EnableElement(_batchInstance.UiElements.AddFilesButton);
            UI.EnableElement(_batchInstance.UiElements.OpenFilesButton);
            UI.EnableElement(_batchInstance.UiElements.TestFilesButton);
            UI.EnableElement(_batchInstance.UiElements.ClearResultsButton);
            UI.EnableElement(_batchInstance.UiElements.RemoveFilesButton);
            UI.EnableElement(_batchInstance.UiElements.SearchOutputButton);

            // these elements should be disabled after testing of a batch is complete
            UI.DisableElement(_batchInstance.UiElements.StopTestingButton);
        }

        /// <summary>
        /// Testing state: Stop is the only batch button left enabled.
        /// </summary>
        private void Batch_Buttons_Loaded_Testing()
        {
            // These elements should only be enabled while when a file is being tested
            UI.EnableElement(_batchInstance.UiElements.StopTestingButton);
            UI.DisableElement(_batchInstance.UiElements.AddFilesButton);
            UI.DisableElement(_batchInstance.UiElements.OpenFilesButton);
            UI.DisableElement(_batchInstance.UiElements.ClearResultsButton);
            UI.DisableElement(_batchInstance.UiElements.SearchOutputButton);

            UI.DisableElement(_batchInstance.UiElements.TestFilesButton);
            UI.DisableElement(_batchInstance.UiElements.RemoveFilesButton);
        }

        /// <summary>
        /// Untested state, for files that are loaded but have no results yet: load, remove and test
        /// actions are enabled, and result actions and Stop are disabled.
        /// </summary>
        private void Batch_Buttons_Loaded_Untested()
        {
            // With no loaded paths the method returns before touching any button, so the buttons
            // keep whatever state they already had.
            if (!_batchInstance.FilePathsLoaded.Any())
            {
                // If no files are loaded ignore this step. What is loaded has not changed.                    
                return;
            }

            // if file(s) were loaded they should be testable and removable.
            UI.EnableElement(_batchInstance.UiElements.AddFilesButton);
            UI.EnableElement(_batchInstance.UiElements.OpenFilesButton);
            UI.EnableElement(_batchInstance.UiElements.RemoveFilesButton);
            UI.EnableElement(_batchInstance.UiElements.TestFilesButton);
            // none of these options are currently valid for files that weren't tested
            UI.DisableElement(_batchInstance.UiElements.ClearResultsButton);
            UI.DisableElement(_batchInstance.UiElements.SearchOutputButton);
            UI.DisableElement(_batchInstance.UiElements.StopTestingButton);
        }

        /// <summary>
        /// Preload state: only Add and Open are enabled, because there is nothing yet to test,
        /// remove, clear or search.
        /// </summary>
        private void Batch_Buttons_Preload()
        {
            // These elements should always be enabled if files aren't loaded or being tested
            UI.EnableElement(_batchInstance.UiElements.AddFilesButton);
            UI.EnableElement(_batchInstance.UiElements.OpenFilesButton);

            // NONE of these options are currently valid
            UI.DisableElement(_batchInstance.UiElements.ClearResultsButton);
            UI.DisableElement(_batchInstance.UiElements.SearchOutputButton);
            UI.DisableElement(_batchInstance.UiElements.StopTestingButton);
            UI.DisableElement(_batchInstance.UiElements.TestFilesButton);
            UI.DisableElement(_batchInstance.UiElements.RemoveFilesButton);
        }

        /// <summary>
        /// Calls ClearAllStats on the BatchStats of every configuration. ResetBatchFileStats
        /// chooses this over ClearBatchStatsResultsOnly when it is asked to clear the file-loaded
        /// counts as well.
        /// </summary>
        private void ClearBatchStatsAll()
        {
            foreach (KeyValuePair<string, BatchStats> batchStat in _batchInstance.BatchStats)
            {
                batchStat.Value.ClearAllStats();
            }
        }

        /// <summary>
        /// Calls ClearTestResultStats on the BatchStats of every configuration. ResetBatchFileStats
        /// uses it when the file-loaded counts must survive the reset.
        /// </summary>
        private void ClearBatchStatsResultsOnly()
        {
            foreach (KeyValuePair<string, BatchStats> batchStat in _batchInstance.BatchStats)
            {
                batchStat.Value.ClearTestResultStats();
            }
        }

        /// <summary>
        /// Blanks the single-file statistics panel, six count labels and six percentage labels, and
        /// clears the status-bar message. SelectionChanged calls it when the selected cell has no
        /// report.
        /// </summary>
        private void ClearStatLabels()
        {
            var numberOfTotal = _batchInstance.UiElements.IndividualFileNumberOfTotal;
            var numberOfOk = _batchInstance.UiElements.IndividualFileNumberOfOk;
            var numberOfMessage = _batchInstance.UiElements.IndividualFileNumberOfMessage;
            var numberOfWarn = _batchInstance.UiElements.IndividualFileNumberOfWarn;
            var numberOfError = _batchInstance.UiElements.IndividualFileNumberOfError;
            var numberOfCriticalErr = _batchInstance.UiElements.IndividualFileNumberOfCriticalError;

            var percentTotal = _batchInstance.UiElements.IndividualFilePercentTotal;
            var percentOk = _batchInstance.UiElements.IndividualFilePercentOk;
            var percentMessage = _batchInstance.UiElements.IndividualFilePercentMessage;
            var percentWarn = _batchInstance.UiElements.IndividualFilePercentWarn;
            var percentError = _batchInstance.UiElements.IndividualFilePercentError;
            var percentCriticalError = _batchInstance.UiElements.IndividualFilePercentCriticalError;

            // The chained assignment is evaluated right to left, so every one of the twelve labels
            // ends up with string.Empty as its Content.
            percentCriticalError.Content = percentError.Content = percentWarn.Content = percentMessage.Content = percentOk.Content = percentTotal.Content = numberOfCriticalErr.Content = numberOfError.Content = numberOfWarn.Content = numberOfMessage.Content = numberOfOk.Content = numberOfTotal.Content = string.Empty;
                
            SetUserMessage(string.Empty, Colors.Transparent);
        }

        /// <summary>
        /// Opens the text or XML result file of the selected grid cell in the default viewer,
        /// picked by xmlresults.
        /// </summary>
        private void ContextMenuOpenResults(bool xmlresults = false)
        {
            if (BatchCellRowIndexOutOfBounds())
            {
                // invalid selection made.
                return;
            }

            string resultFilePath;

            if (xmlresults)
            {
                // The path column holds a BatchFileCellInfo instead of a result cell, so selecting
                // it returns here without a message.
                if (!(GetSelectedCellInfo() is BatchResultCellInfo batchResultCell)) return;
                resultFilePath = batchResultCell.XmlResultFilePath;
            }
            else
            {
                if (!(GetSelectedCellInfo() is BatchResultCellInfo batchResultCell)) return;
                resultFilePath = batchResultCell.ResultFilePath;
            }

            // A cell that has not been tested carries no result path, so it gets the "not found"
            // alert instead of opening a viewer.
            if (resultFilePath == null || !File.Exists(resultFilePath))
            {
                UI.AlertUser("Results File Not Found", "No results file was found.");
            }
            else
            {
                FileIO.DisplayFile(resultFilePath);
            }
        }

        /// <summary>
        /// Opens the results folder of the selected result cell. ProcessFile sets that folder to
        /// the batch results directory, not to the per-configuration Text Output subfolder.
        /// </summary>
        private void ContextMenuOpenResultsFolder()
        {
            if (BatchCellRowIndexOutOfBounds())
            {
                // invalid selection made.
                return;
            }

            if (!(GetSelectedCellInfo() is BatchResultCellInfo batchResultCell)) return;
            string resultPath = batchResultCell.ResultFolderPath;

            // Both a missing path and a folder deleted since testing lead to the alert and an
            // early return.
            if (resultPath == null || !Directory.Exists(resultPath))
            {
                UI.AlertUser("Results Folder Not Found", "No results folder was found.");
                return;
            }

            FileIO.OpenOutputFolderIfPossible(resultPath);
        }

        /// <summary>
        /// Opens the source transaction of the selected row. The path is taken from the row's path
        /// column, whatever column the selected cell is in.
        /// </summary>
        private void ContextMenuOpenSource()
        {
            if (BatchCellRowIndexOutOfBounds())
            {
                // invalid selection made.
                return;
            }
            // GetPathIdx returns -1 when the table has no path column; sourcePath then stays null
            // and File.Exists(null) returns false, so the user sees the alert.
            int pathIdxInDgColumns = GetPathIdx();

            // The path cell's ToString value is used as the file path.
            string sourcePath = pathIdxInDgColumns == -1 ? null : _batchInstance.DataTableOfFilesAndConfigsToTest.Rows[GetSelectedCellRowIndex()][pathIdxInDgColumns].ToString();
            if (!File.Exists(sourcePath))
            {
                UI.AlertUser("Source File Not Found", "No source file was found.");
                return;
            }

            FileIO.DisplayFile(sourcePath);
        }

        /// <summary>
        /// Opens the folder that holds the selected row's source file, taken from the path column's
        /// text like ContextMenuOpenSource.
        /// </summary>
        private void ContextMenuOpenSourceFolder()
        {
            if (BatchCellRowIndexOutOfBounds())
            {
                // invalid selection made.
                return;
            }

            string sourcePath = _batchInstance.DataTableOfFilesAndConfigsToTest.Rows[GetSelectedCellRowIndex()][GetPathIdx()].ToString();
            if (!File.Exists(sourcePath))
            {
                UI.AlertUser("Source File Not Found", "No source file was found.");
                return;
            }

            var fileInfo = new FileInfo(sourcePath);
            // FileInfo.Directory is null for a path with no parent directory, and then nothing is
            // opened.
            if (fileInfo.Directory != null)
                FileIO.OpenOutputFolderIfPossible(fileInfo.Directory.FullName);
        }

        /// <summary>
        /// Drag and Drop a file and ability to run tests.
        /// </summary>
        /// <param name="fileList"></param>
        private void DgBatchFiles_Dropped(List<string> fileList)
        {
            // A null drop list is ignored; any other list is passed on to SetBatchFiles.
            if (fileList == null)
            {
                return;
            }

            SetBatchFiles(fileList, true);
        }

        private void DgBatchFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged();
        }

        private void DisplayLog()
        {
            _batchInstance.UiElements.BatchOutput.Text = _batchInstance.CurrentLog;
        }

        /// <summary>
        /// Returns true when the file's extension differs from invalidExt. FileInfo.Extension keeps
        /// the leading dot and only that side is lowercased, so invalidExt must be given as ".xml",
        /// not "xml" or ".XML". For example, "a.XML" against ".xml" gives false, so that file is
        /// excluded.
        /// </summary>
        private bool ExcludeInvalidFormat(string path, string invalidExt)
        {
            var file = new FileInfo(path);

            return !file.Extension.ToLower().Equals(invalidExt);
        }

        /// <summary>
        /// Wires the batch background workers to their handlers, sets the file-dialog filters and
        /// stores references to this window's controls in _batchInstance.UiElements for the other
        /// batch methods.
        /// </summary>
        private void InitializeBatch()
        {
            // ReportProgress raises InvalidOperationException unless WorkerReportsProgress is
            // true, and CancellationPending can only be set when cancellation is supported.
            // ProcessFile relies on both.
            _batchInstance.FileTesterBgw.WorkerReportsProgress = true;
            _batchInstance.FileTesterBgw.WorkerSupportsCancellation = true;
            _batchInstance.FileTesterBgw.ProgressChanged += FileTesterBgwProgressChanged;
            _batchInstance.FileTesterBgw.DoWork += FileTesterBgwDoWork;
            _batchInstance.FileTesterBgw.RunWorkerCompleted += FileTesterBgwRunCompleted;

            _batchInstance.LogLoaderBgw.DoWork += LogLoaderBgwDoWork;
            _batchInstance.LogLoaderBgw.RunWorkerCompleted += LogLoaderBgwRunWorkerCompleted;

            // ProcessFile is attached as the per-file handler, and each call receives the row, the
            // results directory, the transaction path, the worker and its DoWork arguments.
            _batchInstance.ProcessFile += ProcessFile;
            _batchInstance.DefaultExt = "*.*";
            // The filter string alternates a display label and a pattern, separated by bars,
            // giving three choices: all files, .an2 files and .xml files.
            _batchInstance.FileTypes = "All Files (*.*)|*.*|AN2 Files (*.an2)|*.an2|XML Files (*.xml)|*.xml";

            // set _batchInstance UiElements
            _batchInstance.UiElements.BatchOutput = TxtBatchOutput;
            _batchInstance.UiElements.ProgressBar = SbarProgress;
            _batchInstance.UiElements.UserMessage = SbarUserMessage;

            _batchInstance.UiElements.IndividualFileNumberOfTotal = LblNumberOfTotal;
            _batchInstance.UiElements.IndividualFileNumberOfOk = LblNumberOfOk;
            _batchInstance.UiElements.IndividualFileNumberOfMessage = LblNumberOfMessage;
            _batchInstance.UiElements.IndividualFileNumberOfWarn = LblNumberOfWarn;
            _batchInstance.UiElements.IndividualFileNumberOfError = LblNumberOfError;
            _batchInstance.UiElements.IndividualFileNumberOfCriticalError = LblNumberOfCriticalError;

            _batchInstance.UiElements.IndividualFilePercentTotal = LblPercentTotal;
            _batchInstance.UiElements.IndividualFilePercentOk = LblPercentOk;
            _batchInstance.UiElements.IndividualFilePercentMessage = LblPercentMessage;
            _batchInstance.UiElements.IndividualFilePercentWarn = LblPercentWarn;
            _batchInstance.UiElements.IndividualFilePercentError = LblPercentError;
            _batchInstance.UiElements.IndividualFilePercentCriticalError = LblPercentCriticalError;

            _batchInstance.UiElements.AddFilesButton = BtnBatchAddFiles;
            _batchInstance.UiElements.OpenFilesButton = BtnBatchOpenFiles;
            _batchInstance.UiElements.TestFilesButton = BtnBatchTestFiles;
            _batchInstance.UiElements.ClearResultsButton = BtnBatchClearResults;
            _batchInstance.UiElements.RemoveFilesButton = BtnBatchRemoveFiles;
            _batchInstance.UiElements.SearchOutputButton = BtnBatchSearchOutput;
            _batchInstance.UiElements.StopTestingButton = BtnBatchStopTesting;

            _batchInstance.UiElements.DataGrid = DgBatchFiles;
            // Without AllowDrop the grid raises no drop events, so files could not be dragged onto
            // it for DgBatchFiles_Dropped.
            _batchInstance.UiElements.DataGrid.AllowDrop = true;
        }

        /// <summary>
        /// Refreshes the configuration path, selected-configuration and version labels.
        /// </summary>
        private void InitializeVariables()
        {
            SetConfigurationPathLabels();
            SetEditorSelectedConfigLabel();
            SetVersionLabels();
        }

        /// <summary>
        /// Stores the text of the log file in CurrentLog, or a notice when the file no longer
        /// exists. DisplayLog then copies CurrentLog into the output box.
        /// </summary>
        private void LoadLog(string output)
        {
            _batchInstance.CurrentLog = !File.Exists(output) ? "Text Output Log File Cannot Be Found. It has either been moved or deleted." : FileIO.ReadTextFile(output);
        }

        /// <summary>
        /// Appends one table row for a source file. The path column gets a BatchFileCellInfo and
        /// every configuration column gets an untested result cell, so with configurations A and B
        /// the row holds one file cell and two result cells.
        /// </summary>
        private void NewBatchDataRow(string path)
        {
            // Without a selected configuration there are no result columns to fill, so no row is
            // added.
            if (!SelectedConfigurations.Any())
            {
                // no configurations should be selected, so don't do anything.
                return;
            }

            BatchResultCellInfo.eTransactionType fileType;
            try
            {
                // FileIsXml decides whether the file will later be run through the XML or the
                // traditional tester. If the file cannot be read, the error is reported and no row
                // is added.
                fileType = FileIO.FileIsXml(path) ? BatchResultCellInfo.eTransactionType.Xml : BatchResultCellInfo.eTransactionType.Traditional;
            }
            catch (Exception ex)
            {
                FileIO.ReportFileAccessError(path, ex);
                return;
            }

            DataRow newRow = _batchInstance.DataTableOfFilesAndConfigsToTest.NewRow();
            int pathIdx = GetPathIdx();

            foreach (DataColumn column in _batchInstance.DataTableOfFilesAndConfigsToTest.Columns)
            {
                if (column.Ordinal == pathIdx)
                {
                    continue;
                }

                // Each cell starts as not tested with the "not completed" result. ProcessFile
                // reads TransactionType from this cell to pick the tester.
                var newCell = new BatchResultCellInfo
                {
                    OverallResult = eOverallResult.N_SPECIFIED_TEST_NOT_COMPLETED,
                    ConfigName = column.ColumnName,
                    SourceFilePath = path,
                    TransactionType = fileType,
                    Tested = false
                };

                newRow[column.Ordinal] = newCell;
                // Passing false counts the cell as loaded, not as a test result, so the
                // file-loaded statistics grow before any testing.
                UpdateBatchStats(newCell, false);
            }

            newRow[pathIdx] = new BatchFileCellInfo
            {
                SourceFilePath = path
            };

            _batchInstance.DataTableOfFilesAndConfigsToTest.Rows.Add(newRow);
        }

        /// <summary>
        /// Loads the selected row's source file into the traditional transaction editor and
        /// switches the configuration combo box to the selected cell's configuration.
        /// </summary>
        private void OpenInEditor()
        {
            var curr = string.Empty;
            try
            {
                // When BatchPreTest, the bounds check or the dirty-file prompt stops the load, the
                // method returns before any file is touched; the last two also clear the override
                // cursor.
                if (!BatchPreTest()) return;
                if (BatchCellRowIndexOutOfBounds())
                {
                    // invalid selection made.
                    Mouse.OverrideCursor = null;
                    return;
                }
                if (!ContinueAfterDirtyFilePrompt())
                {
                    Mouse.OverrideCursor = null;
                    return;
                }

                // curr is assigned before anything that may fail, so the catch block can include
                // the file location in its alert.
                curr = _batchInstance.DataTableOfFilesAndConfigsToTest.Rows[GetSelectedCellRowIndex()][GetPathIdx()].ToString();
                // PreventXmlFileInEditor decides whether the load can go on; when it returns false
                // the method stops before the wait cursor is set.
                if (!PreventXmlFileInEditor(curr)) return;

                // an exception is thrown if the selected file is no longer named that same as it was sent to the batch
                Mouse.OverrideCursor = Cursors.Wait;

                // The combo box holds GetName(true), which may differ from the column's name.
                ChangeComboBoxConfigsSelection(GetSelectedCellConfiguration()?.GetName(true));
                OpenFileInEditor(curr);
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = null;
                UI.AlertUser("Unable to Load File", string.Format("The Selected File could not be loaded into the Traditional Transaction Editor.{0}", string.IsNullOrEmpty(curr) ? string.Empty : string.Format(" File Location: {0}", curr)));
            }
        }

        /// <summary>
        /// Tests one transaction file against every selected configuration on the batch worker. For
        /// each result column it writes a text report and optional XML output, adds the run to the
        /// batch summary report, and stores a tested result cell back in the row. A one-file
        /// summary is written after the loop.
        /// </summary>
        private void ProcessFile(DataRow row, string resultsDir, string transactionPath, BackgroundWorker worker, CancelEventArgs doWorkEventArgs)
        {
            if (!File.Exists(transactionPath))
            {
                // batch testing a file or resource that isn't found. shouldn't get here, but just in case, skipping.
                return;
            }

            var summaryResult = new StringBuilder();
            FileIO.ApplicationNameAndVersion(summaryResult);
            summaryResult.AppendLine();
            // fileOverallResult is overwritten by each configuration's outcome, so the cell built
            // in an iteration carries the result of that iteration's test only.
            var fileOverallResult = eOverallResult.CONFORMANCE_TEST_SUCCESSFUL;

            var selected = new List<MrtConfig>();

            // SelectedConfigurations is read on the UI thread through the Dispatcher, and the loop
            // then works on this copy. If Dispatcher is null the list stays empty and every column
            // is skipped.
            Dispatcher?.Invoke(() => selected = SelectedConfigurations.ToList()); // make local copy

            foreach (DataColumn configNameColumn in _batchInstance.DataTableOfFilesAndConfigsToTest.Columns)
            {
                // Cancellation is checked before each column. On cancel the progress bar is reset
                // and the DoWork arguments are marked cancelled, and the method returns without
                // writing this file's summary.
                if (worker.CancellationPending)
                {
                    worker.ReportProgress(0);  // Clears the Progress Bar
                    doWorkEventArgs.Cancel = true;
                    return;
                }

                if (configNameColumn.Ordinal == GetPathIdx()) continue;

                // Columns are matched to configurations by GenericConfig.Settings.Name. Output
                // folders use the column name, while the XML output and the summary report use
                // GetName(true).
                MrtConfig config = selected.FirstOrDefault(x => x.GenericConfig.Settings.Name == configNameColumn.ColumnName);

                if (config == null) continue;
                string configName = config.GetName(true);


                // The text report goes to resultsDir\Text Output\<column name>\, named from
                // FileIO.GetFileNameFromPath of the transaction plus ".txt".
                string configResultsDir = FileIO.CombinePaths(FileIO.CombinePaths(resultsDir, "Text Output"), configNameColumn.ColumnName);


                if (!Directory.Exists(configResultsDir))
                {
                    // Directory.CreateDirectory also creates any missing parent folders, such as
                    // "Text Output" on the first configuration.
                    Directory.CreateDirectory(configResultsDir);
                }

                string resultPath = FileIO.CombinePaths(configResultsDir, string.Format("{0}{1}", FileIO.GetFileNameFromPath(transactionPath), ".txt"));
                string xmlResultFilePath = null;

                // A cell that is not a result cell has no transaction type to test with, so that
                // column is skipped.
                if (!(row[configNameColumn.Ordinal] is BatchResultCellInfo cellInfo)) continue;

                Report curReport;

                // The transaction type stored when the row was built selects the NIEM tester
                // (Process) or the traditional tester (Test). Both branches write the same kinds
                // of output.
                if (cellInfo.TransactionType == BatchResultCellInfo.eTransactionType.Xml)
                {
                    var conformanceTest = new NiemCtsMrt(config, transactionPath, TestingOptions);
                    conformanceTest.Process();

                    fileOverallResult = conformanceTest.OverallResult;

                    summaryResult.AppendLine(string.Format("Result: {0} - {1}", conformanceTest.OverallResult, resultPath));

                    curReport = conformanceTest.MakeReport(transactionPath, resultPath);

                    FileOutput.WriteToFile(resultPath, conformanceTest.PrintResultsReport(DisplayErrorsOnly));

                    // XML output is written only when XmlOutputOption is set, and the serializer
                    // is set up before the first write.
                    if (XmlOutputOption)
                    {
                        Output.SetupXml_XmlSeralizerIfPossibleAndNecessary(conformanceTest);
                        xmlResultFilePath = FileIO.XmlOutputNoTimeStamp(Output.Xml_XmlSeralizer, transactionPath, resultsDir, configName, conformanceTest);
                    }


                  // The last argument marks the run as XML here and as traditional in the other
                  // branch.
                  _mrtBatchStatSummaryReport.AddReport(configName, conformanceTest, transactionPath, true);

                }
                else
                {
                    var conformanceTestTrad = new TraditionalCtsMrt(config, transactionPath, true, TestingOptions);
                    conformanceTestTrad.Test();

                    fileOverallResult = conformanceTestTrad.OverallResult;

                    summaryResult.AppendLine(string.Format("Result: {0} - {1}", conformanceTestTrad.OverallResult, resultPath));

                    var sb = new StringBuilder();

                    curReport = conformanceTestTrad.MakeReport(transactionPath, resultPath);

                    sb.Append(conformanceTestTrad.PrintResultsReport(DisplayErrorsOnly));

                    FileOutput.WriteToFile(resultPath, sb);

                    if (XmlOutputOption)
                    {
                        Output.SetupTraditional_XmlSeralizerIfPossibleAndNecessary(conformanceTestTrad.TransactionUnderTest);
                        xmlResultFilePath = FileIO.XmlOutputNoTimeStamp(Output.Traditional_XmlSeralizer, transactionPath, resultsDir, configName, conformanceTestTrad.TransactionUnderTest);
                    }


                   _mrtBatchStatSummaryReport.AddReport(configName, conformanceTestTrad, transactionPath, false);
                }

                // A new cell replaces the untested one. When no XML output was written its XML
                // path is stored as an empty string, not null.
                var newCellInfo = new BatchResultCellInfo
                {
                    OverallResult = fileOverallResult,
                    ConfigName = cellInfo.ConfigName,
                    ResultFilePath = resultPath,
                    XmlResultFilePath = xmlResultFilePath ?? string.Empty,
                    ResultFolderPath = resultsDir,
                    SourceFilePath = cellInfo.SourceFilePath,
                    Report = curReport,
                    TransactionType = cellInfo.TransactionType,
                    Tested = true
                };

                row[configNameColumn.Ordinal] = newCellInfo;

                // Passing true counts this cell as a test result, where NewBatchDataRow passed
                // false to count it as loaded.
                UpdateBatchStats(newCellInfo, true);

                UpdateBatchFileStats(configNameColumn.Ordinal + 1);
            }
            // The summary lists one "Result: <outcome> - <report path>" line per tested
            // configuration.
            string summarySingleFileOutputPath = BioCtsMrtNames.ConformanceSingleFileSummaryFilePath(resultsDir, transactionPath);

            // writes a Summary of Individual File Results to a text file in the test software's results folder.
            FileOutput.WriteToFile(summarySingleFileOutputPath, summaryResult.ToString());
        }

        /// <summary>
        /// Rebuilds _dtStats, the statistics grid, as a "Stat" label column plus one string column
        /// per configuration column, with one row per label from AllStatLabels. Loaded-file counts
        /// are refilled and every other statistic is set to "0".
        /// </summary>
        private void ResetBatchFileStats(bool clearFileLoadedStats = false)
        {
            _dtStats = new DataTable();

            // if there's not config loaded the Grid that displays the batch stats should not be visible.
            if (!SelectedConfigurations.Any())
            {
                // With no configurations the empty table is bound, the grid is collapsed and the
                // message label is shown in its place.
                DgBatchStats.ItemsSource = null;
                DgBatchStats.ItemsSource = _dtStats.AsDataView();
                DgBatchStats.Visibility = Visibility.Collapsed;
                LblBatchStatMessage.Visibility = Visibility.Visible;

                return;
            }
            DgBatchStats.Visibility = Visibility.Visible;
            LblBatchStatMessage.Visibility = Visibility.Collapsed;

            _dtStats.Columns.Add(new DataColumn("Stat"));

            // Populates DataTable representing BatchStat Status Grid with columns from current selected configs
            foreach (DataColumn column in _batchInstance.DataTableOfFilesAndConfigsToTest.Columns)
            {
                // The path column gets no statistics column. When GetPathIdx is -1 every column is
                // skipped, so the grid keeps only the "Stat" column.
                if (column.Ordinal == GetPathIdx() || GetPathIdx() == -1)
                {
                    continue;
                }

                string colName = column.ColumnName;
                _dtStats.Columns.Add(new DataColumn(colName, typeof(string)));
            }

            // ItemsSource is cleared before the new view is bound, here and in the
            // no-configuration branch above.
            DgBatchStats.ItemsSource = null;
            DgBatchStats.ItemsSource = _dtStats.AsDataView();

            // Populates batch results data table
            foreach (string statLabel in _batchStatLabels.AllStatLabels())
            {
                DataRow row = _dtStats.NewRow();
                row[0] = statLabel;
                _dtStats.Rows.Add(row);
            }

            // When clearFileLoadedStats is true all statistics are cleared, loaded counts
            // included; otherwise only the test-result statistics are cleared before the grid is
            // refilled.
            if (clearFileLoadedStats)
            {
                ClearBatchStatsAll();
            }
            else
            {
                ClearBatchStatsResultsOnly();
            }

            // Updates Data Table Cell Values

            foreach (DataColumn column in _dtStats.Columns)
            {
                int i = 0;
                int j = column.Ordinal;
                // Column 0 holds the statistic labels, so only configuration columns get values.
                if (j == 0) continue;

                // A column with no BatchStats entry is read from a new BatchStats built for its
                // name; that object is not added to the dictionary.
                if (!_batchInstance.BatchStats.TryGetValue(column.ColumnName, out BatchStats stat))
                {
                    stat = new BatchStats(column.ColumnName);
                }

                foreach (DataRow row in _dtStats.Rows)
                {
                    // The row counter i follows AllStatLabels, whose rows are the statistic
                    // numbers: the loaded counts for all, traditional and XML files go on their
                    // rows, and every other row is reset to "0".
                    switch (i)
                    {
                        case (int)eBatchStatType.FilesLoaded:
                            row[j] = stat.Stats[eBatchStatType.FilesLoaded].GetNew();
                            break;
                        case (int)eBatchStatType.TraditionalFilesLoaded:
                            row[j] = stat.Stats[eBatchStatType.TraditionalFilesLoaded].GetNew();
                            break;
                        case (int)eBatchStatType.XmlFilesLoaded:
                            row[j] = stat.Stats[eBatchStatType.XmlFilesLoaded].GetNew();
                            break;
                        default:
                            row[j] = "0";
                            break;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Handles a new grid selection. For a result cell it shows that cell's result-file output
        /// and fills the single-file statistic labels from its report, or blanks them when there is
        /// no report.
        /// </summary>
        private void SelectionChanged()
        {
            if (BatchCellRowIndexOutOfBounds())
            {
                // invalid selection made.
                return;
            }
            if (!(GetSelectedCellInfo() is BatchResultCellInfo batchResultCell)) return;

            BatchOutputMessage(batchResultCell.ResultFilePath);

            Report curReport = batchResultCell.Report;

            // A cell that has not been tested has no report, which is why the labels are cleared
            // instead of filled.
            if (curReport == null)
            {
                ClearStatLabels();
            }
            else
            {
                // After the labels are filled, _search.LastIndex is set back to 0 whenever a
                // search object exists.
                UpdateSingleFileStatLabels(curReport);

                // rest the current search index
                if (_search != null) _search.LastIndex = 0;
            }
        }

        #endregion UI Control Methods
    }
}
