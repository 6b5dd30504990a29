/*
 * Drives two workflows in the main window. In the editor workflow, a chain of background workers
 * reads a file, parses it into a TraditionalCtsMrt using _selectedConfig, tests it, and computes
 * hashes; each worker's completion handler updates the UI or starts the next worker. In the batch
 * workflow, SetupDataGrid builds a DataTable with one result column per selected configuration
 * plus a trailing Path column. BatchProcess then runs each row's file through
 * _batchInstance.ProcessFile on a worker, and UpdateBatchStats keeps per-configuration tallies.
 * The grid-selection helpers turn the selected cell into DataTable row and column indices, and
 * they rely on Path always being the last column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Xml;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Reporting;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.XmlConfigurations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Cts;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts;

using WinFormsDialogResult = System.Windows.Forms.DialogResult;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchResultCell;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    /// <summary>
    ///    Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow:
        Window
    {
        /// <summary>
        /// User-facing messages and file-dialog filters. The filters use the dialog format of
        /// pipe-separated description and pattern pairs. BatchOutputMessage compares its input
        /// against NoFilesSelected by value, so that text also works as a marker.
        /// </summary>
        const string
            LoadingLogMessage = "Loading Text Log Output file...",
            NoFilesSelected = "Click on a row on the left to view results.",
            NoResults = "There are no results.",
            MrtConfigErrorsAlertTitle = "MRT Errors Detected",
            MrtConfigErrorsMessage =
                "Errors were detected in the configuration or MRT files. To perform conformance tests, please correct " +
                "the MRT errors logged to: {0}",
            DefaultBin = "*.bin",
            DefaultTxt = "*.txt",
            FileTypesBinAll = "All Files (*.*)|*.*|Binary File (*.bin)|*.bin",
            FileTypesTxtAll = "Text File (*.txt)|*.txt|All Files (*.*)|*.*";

        protected const string
            mssg_cannotModifyFld1 = "The first field in each record is required for parsing and cannot be modified.",
            title_CannotModifyFld1 = "Cannot modify Field xx.001";

        public static List<MrtConfig> ValidConfigsInFile;
        /// <summary>
        /// Static, so all MainWindow instances share it. BatchProcess replaces it with a new
        /// instance at the start of each run and writes its ReportSummary after the last row.
        /// </summary>
        private static AN_MRT_BatchStats _mrtBatchStatSummaryReport;

        /// <summary>
        /// Source of the DgBatchStats grid, rebound through RefreshStatGrid.
        /// </summary>
        private DataTable
            _dtStats;

        private bool _rightClickedRowTrad;

        public static StackPanel StackPanelOptionsConfigs;
        protected ANSI_PELSALIO_MRT_Reader MrtReader;
        private string
            configFilePath, // Path to MRT records configuration file
            previousConfigPath;

        private bool
            previousTabStatus,
            configPathSelected;

        /// <summary>
        /// Written by BgwEditorFileParserDoWork and read by its completion handler, which uses it
        /// to decide whether to continue on to testing.
        /// </summary>
        private bool _editorParsedBytesIntoTransaction;
        /// <summary>
        /// Both hashes are computed on the hash worker and only shown on the UI thread by
        /// UpdateEditorFileAndHash, so the file on disk can be compared with the edited
        /// transaction.
        /// </summary>
        private string _fileUnderTestHash;
        private TraditionalCts _loadedCts;
        private string _pathInEditor;
        private MrtConfig _selectedConfig;
        private string _transactionInMemoryHash;
        private byte[] _editorInformationItemBytesPreModification;
        private Search _search;
        private string[] CliArgs;

        /// <summary>
        /// Touches UI text boxes, so it is called from a RunWorkerCompleted handler rather than
        /// from DoWork.
        /// </summary>
        private void UpdateEditorFileAndHash()
        {
            UpdateEditorFileSize();
            TxtFileHash.Text = _fileUnderTestHash;
            TxtMemoryHash.Text = _transactionInMemoryHash;
        }

        /// <summary>
        /// Serializes the transaction and keeps a copy of the bytes in _previousBytes. The list is
        /// cleared first so it holds only the latest snapshot. The same bytes are then parsed back,
        /// so the in-memory transaction matches its written form.
        /// </summary>
        private void UpdateLoadedTransactionData()
        {
            var bytes = _loadedCts.Transaction.Write();

            _previousBytes.Clear();
            _previousBytes.AddRange(bytes);

            _loadedCts.Transaction.Parse(bytes);
        }

        /// <summary>
        /// Runs the table-of-contents fix without reinitializing the transaction first, then the
        /// general AutoFix, all off the UI thread.
        /// </summary>
        private void BgwEditorAutoFixDoWork( object sender, DoWorkEventArgs e )
        {
            _loadedCts.Transaction.AutoFixTocTable(reinitializeTransaction: false);
            _loadedCts.Transaction.AutoFix();
        }

        /// <summary>
        /// After auto-fix, disables the editor and tabs, then retests and refreshes so the
        /// displayed results reflect the fixed transaction.
        /// </summary>
        private void BgwEditorAutoFixRunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            ElementsDisableEditorAll();
            DisableTabsForEditor();
            EditorTestFile();
            EditorRefresh();
        }

        private void BgwEditorFileLoaderDoWork( object sender, DoWorkEventArgs e )
        {
            // The bytes travel to the completion handler through e.Result; a null result there is
            // reported as an inaccessible file.
            e.Result = FileIO.Read(_pathInEditor); // Pass in file
        }

        private void BgwEditorFileLoaderRunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // The as cast yields null both for a missing result and for a result that is not a
            // byte array, and both cases get the same warning.
            var bytes = e.Result as byte[];

            if (bytes == null)
            {
                UI.WarnUser("File Not Accessible",
                    "The file could not be found on disk. The file may have been moved, modified, or otherwise made " +
                    "un-accessible.");
            }
            else
            {
                UpdateEditorConfigurationStatusLabel($"PARSING TRANSACTION from File: " +
                    $"{FileIO.GetFileNameFromPath(_pathInEditor)}...");

                // Called without an argument, so the parser's e.Argument is null and it re-reads
                // from _pathInEditor instead of using these bytes.
                _bgwEditorFileParser.RunWorkerAsync();
            }
        }

        private void BgwEditorFileParserDoWork( object sender, DoWorkEventArgs e )
        {
            // If params were passed in the file path is changed.
            var path = e.Argument as string ?? _pathInEditor;

            // With no configuration selected no CTS object is built, which leaves the parse flag
            // false.
            _loadedCts = _selectedConfig == null
                             ? null
                             : new TraditionalCtsMrt(_selectedConfig, path, true, TestingOptions);

            if (_loadedCts == null)
            {
                _editorParsedBytesIntoTransaction = false;

                if (_selectedConfig == null)
                {
                    UI.WarnUser("No Configuration Selected",
                        "No configuration was selected. Please select a configuration from the drop down menu.");
                }
            }
            else
            {
                _editorParsedBytesIntoTransaction = true;
                _loadedCts.FileUnderTestPath = path;
            }
        }

        private void BgwEditorFileParserRunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            // Parsing failed or no configuration was chosen. The warning names the configuration
            // type when one exists; for example, a name of X gives "could not be parsed into a
            // Transaction of type X.".
            if (!_editorParsedBytesIntoTransaction)
            {
                var name = _selectedConfig?.GetName();

                UI.WarnUser("Data Not Parsed",
                    $"The file could not be parsed into a Transaction" +
                    $"{( string.IsNullOrEmpty(name) ? string.Empty : $" of type {name}" )}.");

                return;
            }

            EditorUiSetDataSources();

            UpdateEditorConfigurationStatusLabel($"TESTING File: {FileIO.GetFileNameFromPath(_loadedCts.FileUnderTestPath)}...");

            // RunWorkerAsync throws InvalidOperationException on a busy BackgroundWorker, so a
            // test already in progress is left to finish.
            if (_bgwEditorFileTester.IsBusy)
                return;

            DisableTabsForEditor();
            _bgwEditorFileTester.RunWorkerAsync();
        }

        private void BgwEditorFileTesterDoWork( object sender, DoWorkEventArgs e )
        {
            if (_selectedConfig == null || _loadedCts == null)
            {
                UI.WarnUser("No Configuration Selected",
                    "No configuration was selected. Please select a configuration from the drop down menu.");

                return;
            }

            // Order matters: the transaction is snapshotted and re-parsed from its serialized
            // bytes, then Clear is called, and only then does Test run.
            UpdateLoadedTransactionData();

            _loadedCts.Transaction.Clear();

            _loadedCts.Test();
        }

        private void BgwEditorFileTesterRunWorkerCompleted( object s, RunWorkerCompletedEventArgs e )
        {
            // Covers the case where DoWork returned early because no configuration or CTS object
            // existed.
            if (_loadedCts == null)
                return;

            TransTitle.Text = $"Transaction Level Results (Count: {_loadedCts.Results.Count})";

            ExpTransaction.Visibility = Visibility.Visible;

            EditorRefresh();

            EditorPostTest();
        }

        private void BgwEditorHashDoWork( object sender, DoWorkEventArgs e )
        {
            // Both hashes are read on the worker thread; UpdateEditorFileAndHash displays them
            // once the worker completes.
            _fileUnderTestHash = _loadedCts.FileUnderTest_SHA2_512_Hash;
            _transactionInMemoryHash = GetCurrentFileHash();
        }

        private void BgwEditorHashRunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
        {
            UpdateEditorFileAndHash();
        }

        #region File Input Tab

        /// <summary>
        /// True only when a cell is selected, its indices fall inside the DataTable, and its column
        /// is the trailing Path column.
        /// </summary>
        protected bool BatchCellSelectionIsPathCell
        {
            get
            {
                return !BatchCellColumnIndexOutOfBounds()
                    && !BatchCellRowIndexOutOfBounds()
                    && GetSelectedCellColumnIndex() == GetPathIdx();
            }
        }

        /// <summary>
        /// The complement among in-bounds selections: any column before Path, which holds a
        /// per-configuration result.
        /// </summary>
        protected bool BatchCellSelectionIsResultCell
        {
            get
            {
                return !BatchCellColumnIndexOutOfBounds()
                    && !BatchCellRowIndexOutOfBounds()
                    && GetSelectedCellColumnIndex() != GetPathIdx();
            }
        }

        /// <summary>
        /// SetupDataGrid always adds Path after the configuration columns, so it is the last
        /// column. For example, two configurations give three columns and a path index of 2. A null
        /// table gives -1, and so does a table with no columns.
        /// </summary>
        public int GetPathIdx()
        {
            return _batchInstance.DataTableOfFilesAndConfigsToTest == null
                       ? -1
                       : _batchInstance.DataTableOfFilesAndConfigsToTest.Columns.Count - 1;
        }

        /// <summary>
        /// Rebuilds the batch table from scratch. With no selected configurations, it binds an
        /// empty table and resets statistics while keeping the loaded-file counts. Otherwise, it
        /// adds one BatchResultCellInfo column per configuration, named after it, then the Path
        /// column, and reloads the previously loaded files. DataTable column names must be unique,
        /// so configurations are told apart by name.
        /// </summary>
        public void SetupDataGrid()
        {
            _batchInstance.DataTableOfFilesAndConfigsToTest.PrimaryKey = null;
            _batchInstance.DataTableOfFilesAndConfigsToTest = new DataTable();

            var selectedConfigs = SelectedConfigurations;

            if (selectedConfigs.Count == 0)
            {
                _batchInstance.UiElements.DataGrid.ItemsSource = _batchInstance.DataTableOfFilesAndConfigsToTest.AsDataView();
                ResetBatchFileStats(clearFileLoadedStats: false);

                return;
            }

            foreach (var config in selectedConfigs)
            {
                _batchInstance.DataTableOfFilesAndConfigsToTest.Columns.Add(
                    new DataColumn(config.GetName(), typeof(BatchResultCellInfo)));
            }

            var pathColumn = new DataColumn("Path", typeof(BatchFileCellInfo));

            _batchInstance.DataTableOfFilesAndConfigsToTest.Columns.Add(pathColumn);
            // The Path column is the primary key, so each file path can appear in only one row.
            _batchInstance.DataTableOfFilesAndConfigsToTest.PrimaryKey = new[] { pathColumn };

            _batchInstance.UiElements.DataGrid.ItemsSource = _batchInstance.DataTableOfFilesAndConfigsToTest.AsDataView();

            ResetBatchFileStats(clearFileLoadedStats: true);
            // Re-adds the files that were loaded before the rebuild so they get cells in the new
            // configuration columns. The alert is suppressed because no new user action triggered
            // this.
            SetBatchFiles(_batchInstance.FilePathsLoaded, alertInvalidConfig: false);
        }

        /// <summary>
        ///    Two-dimensional part of the coordinates that
        ///    specify the location of the currently selected
        ///    <see cref="DataGrid"/> cell.
        /// </summary>
        /// <returns>The currently selected cell.</returns>
        protected int GetSelectedCellColumnIndex()
        {
            // The column's place in the grid's Columns, which follows the DataTable's columns
            // whatever order the user drags them into. Returns -1 when no cell is selected.
            var cells = DgBatchFiles.SelectedCells;

            return cells == null || cells.Count < 1
                       ? -1
                       : DgBatchFiles.Columns.IndexOf(cells[0].Column);
        }

        /// <summary>
        /// SetupDataGrid names each result column after its configuration. A Path cell therefore
        /// returns "Path", and an out-of-range selection returns null.
        /// </summary>
        protected string GetSelectedCellConfigName()
        {
            return BatchCellRowIndexOutOfBounds() || BatchCellColumnIndexOutOfBounds()
                       ? null
                       : _batchInstance.DataTableOfFilesAndConfigsToTest.Columns[GetSelectedCellColumnIndex()].ColumnName;
        }

        /// <summary>
        ///    Returns the configuration of a <see cref="DataGrid"/>
        ///    column containing the currently selected cell.
        /// </summary>
        /// <returns>
        ///    The configuration.
        /// </returns>
        protected MrtConfig GetSelectedCellConfiguration()
        {
            var cName = GetSelectedCellConfigName();

            // Matches by exact name, so a selected Path cell, or a name no longer among the
            // selected configurations, yields null.
            return cName == null
                       ? null
                       : SelectedConfigurations.FirstOrDefault(c => c.GetName().Equals(cName));
        }

        protected BatchCellInfo GetSelectedCellInfo()
        {
            if (BatchCellColumnIndexOutOfBounds() || BatchCellRowIndexOutOfBounds())
                return null;

            // Reads the DataTable directly with indices from the selection helpers; the as cast
            // gives null for DBNull or any non-cell value.
            var obj = _batchInstance.DataTableOfFilesAndConfigsToTest.Rows[
                          GetSelectedCellRowIndex()][GetSelectedCellColumnIndex()];

            return obj as BatchCellInfo;
        }

        /// <summary>
        ///    Single-dimensional part of the coordinates that
        ///    specify the location of the currently selected
        ///    <see cref="DataGrid"/> cell.
        /// </summary>
        /// <returns>The currently selected cell.</returns>
        protected int GetSelectedCellRowIndex()
        {
            var cells = DgBatchFiles.SelectedCells;

            // The row index is the item's row in the DataTable, whatever the grid's sort order.
            // Returns -1 when no cell is selected.
            return cells == null || cells.Count < 1
                       ? -1
                       : _batchInstance.DataTableOfFilesAndConfigsToTest.Rows.IndexOf(((DataRowView)cells[0].Item).Row);
        }

        /// <summary>
        ///    This method can update the statistics
        ///    based on the <see cref="BatchResultCellInfo"/>
        ///    for an individual file.
        /// </summary>
        /// <param name="cell">
        ///    object containing information about the file
        ///    that was tested
        /// </param>
        /// <param name="updateResultsOnly">
        ///    update only the results api to exclude
        ///    a files loaded add, because it was
        ///    added earlier in the add process
        /// </param>
        protected void UpdateBatchStats(
            BatchResultCellInfo cell,
            bool      updateResultsOnly = false)
        {
            // Statistics are keyed by the cell's configuration name, and a BatchStats entry is
            // created the first time a name is seen. Example: an XML cell, tested and passing,
            // with updateResultsOnly false, adds one each to XmlFilesLoaded, FilesLoaded,
            // FilesPassing and XmlFilesPassing.
            if (cell == null)
                return;

            BatchStats summaryStats;

            if (!_batchInstance.BatchStats.TryGetValue(cell.ConfigName, out summaryStats))
            {
                summaryStats = new BatchStats(cell.ConfigName);

                _batchInstance.BatchStats.Add(cell.ConfigName, summaryStats);
            }

            // Every transaction type other than Xml is counted as traditional.
            var xml = cell.TransactionType == BatchResultCellInfo.eTransactionType.Xml;

            if (!updateResultsOnly)
            {
                if (xml)
                    summaryStats.Stats[eBatchStatType.XmlFilesLoaded].StatValue++;
                else
                    summaryStats.Stats[eBatchStatType.TraditionalFilesLoaded].StatValue++;

                summaryStats.Stats[eBatchStatType.FilesLoaded].StatValue++;
            }

            // if the transaction has not been tested don't update statistics
            if (!cell.Tested)
                return;

            // Any overall result other than Pass is counted as failing.
            if (cell.OverallResult == eOverallResult.Pass)
            {
                summaryStats.Stats[eBatchStatType.FilesPassing].StatValue++;

                if (xml)
                    summaryStats.Stats[eBatchStatType.XmlFilesPassing].StatValue++;
                else
                    summaryStats.Stats[eBatchStatType.TraditionalFilesPassing].StatValue++;
            }
            else
            {
                summaryStats.Stats[eBatchStatType.FilesFailing].StatValue++;

                if (xml)
                    summaryStats.Stats[eBatchStatType.XmlFilesFailing].StatValue++;
                else
                    summaryStats.Stats[eBatchStatType.TraditionalFilesFailing].StatValue++;
            }
        }

        /// <summary>
        ///    Provide user feedback for file schema errors
        /// </summary>
        protected void WarnUserInvalidSchema(string message, bool defaultUsedInstead = true)
        {
            // The default-schema sentence is appended only when defaultUsedInstead is true.
            UI.WarnUser(
                "Invalid XML Schema",
                $"{message}{(defaultUsedInstead ? " The default Schema files will be used instead." : string.Empty )}");
        }

        private void AlertUserNoValidConfigurationsSelected()
        {
            UI.AlertUser("No Valid Configurations",
                "No valid configurations are selected for testing on the Options tab. Please check that a valid " +
                "configuration file is loaded, and that at least one configuration is checked.");

            // Sends the user to the Options tab, where configurations are checked.
            ChangeTab(BioCtsTab.Options);
        }

        /// <summary>
        /// Resets each non-Path cell to an untested copy, and sets values that are not result cells
        /// to null. It then clears the output, labels and result-only statistics, keeping the
        /// file-loaded counts.
        /// </summary>
        private void BatchClearResults()
        {
            // reset cell attributes to its original
            // when the batch test was never instantiated
            for (var colIdx = 0; colIdx < _batchInstance.DataTableOfFilesAndConfigsToTest.Columns.Count; colIdx++)
            {
                if (colIdx == GetPathIdx())
                    continue;

                foreach (DataRow row in _batchInstance.DataTableOfFilesAndConfigsToTest.Rows)
                {
                    var batchCellInfo = row[colIdx] as BatchResultCellInfo;

                    if (batchCellInfo == null)
                        row[colIdx] = null;
                    else
                        row[colIdx] = batchCellInfo.GetNewUntested();
                }
            }

            _batchInstance.UiElements.BatchOutput.Text = string.Empty;

            ClearStatLabels();
            ClearBatchStatsResultsOnly();
            ResetBatchFileStats(false);

            Batch_Buttons_Loaded_Untested();
        }

        private void BatchOpenDialog(bool clear)
        {
            // Dropping onto the grid is disabled while the dialog is open and re-enabled after it
            // closes.
            _batchInstance.UiElements.DataGrid.AllowDrop = false;

            var ofd = FileIO.OpenFileDialog(true, _batchInstance.DefaultExt, _batchInstance.FileTypes);
            var dResult = ofd.ShowDialog();

            _batchInstance.UiElements.DataGrid.AllowDrop = true;

            // On cancel nothing changes, including the clear requested by the caller.
            if (dResult != WinFormsDialogResult.OK)
                return;

            // Existing files are removed only after the user confirms a new selection.
            if (clear)
                BatchRemoveFiles();

            SetBatchFiles(ofd.FileNames.ToList(), alertInvalidConfig: true);
        }

        /// <summary>
        /// Empty output shows NoResults, and the NoFilesSelected text is shown as is. Anything else
        /// is treated as a log to load on a worker; if that worker is busy, the request is dropped
        /// and the loading message stays.
        /// </summary>
        private void BatchOutputMessage( string output )
        {
            if (string.IsNullOrEmpty(output))
                _batchInstance.UiElements.BatchOutput.Text = NoResults;
            else if (output == NoFilesSelected)
                _batchInstance.UiElements.BatchOutput.Text = NoFilesSelected;
            else
            {
                _batchInstance.UiElements.BatchOutput.Text = LoadingLogMessage;

                // Use bgw to load larger text files 
                if (!_batchInstance.LogLoaderBgw.IsBusy)
                    _batchInstance.LogLoaderBgw.RunWorkerAsync(output);
            }
        }

        private void BatchPostTest()
        {
            // Elapsed time uses Time.Finish, which BatchProcess or BatchStopTest sets. The format
            // hh\:mm\:ss\:fff turns 1 minute 5.25 seconds into 00:01:05:250; hh is the hours
            // component, so whole days do not appear.
            var diff = _batchInstance.Time.Finish - _batchInstance.Time.Start;

            Batch_Buttons_Loaded_PostTest();

            SetUserMessage($"Test Complete! Test Time: {diff.ToString("hh\\:mm\\:ss\\:fff")}",
                UI.PassingColorLight,
                Colors.White);

            // A value of 0 also sets the taskbar progress state to None.
            BatchProgressBars(0);

            // Opens the timestamped output folder created in BatchProcess.
            if (DisplayFolderAfterTest)
                FileIO.OpenOutputFolderIfPossible(
                    Path.Combine(CombinedOutputDir, _batchInstance.TimeStamp),
                    DisplayFolderMinimized);

            UI.EnableElement(TabOptions);
            UI.EnableElement(TabBatchTest);
            UI.EnableElement(TabEdit);
        }

        /// <summary>
        ///    Make sure that the program is not already running. Alert user if it is
        /// </summary>
        private bool BatchPreTest()
        {
            // Refuses to start while the tester worker runs and clears any wait cursor so the UI
            // does not stay busy-looking.
            if (_batchInstance.FileTesterBgw.IsBusy)
            {
                UI.WarnUser("Testing Underway",
                    "Unable to process request; a test is currently being performed.");

                Mouse.OverrideCursor = null;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the batch tester worker. It stamps the start time and creates a timestamped
        /// output directory with a summary subdirectory. It then processes the rows in table order
        /// and writes the summary report. Cancellation is checked before each row: it reports
        /// progress 0, sets Cancel and returns before the summary is written.
        /// </summary>
        private void BatchProcess(BackgroundWorker worker, CancelEventArgs doWorkEventArgs)
        {
            _batchInstance.Time.Start = DateTime.Now;

            // A float keeps the percentage from integer division. Example: with 3 rows, after one
            // file 1/3*100 = 33.3, which truncates to 33.
            var totalCount = (float)_batchInstance.DataTableOfFilesAndConfigsToTest.Rows.Count;
            var completedCount = 0f;

            // configuration combined output directory
            _batchInstance.TimeStamp = FileIO.TimeStampFilesUtc;

            var combinedOutputDirectory = FileIO.CombinePaths(new[] { CombinedOutputDir, _batchInstance.TimeStamp });

            if (!Directory.Exists(combinedOutputDirectory))
                Directory.CreateDirectory(combinedOutputDirectory);

            // summary report
            var summaryPath =
                BioCtsMrtNames.ConformanceSummaryDirectory(combinedOutputDirectory);

            if (!Directory.Exists(summaryPath))
                Directory.CreateDirectory(summaryPath);

            _mrtBatchStatSummaryReport = new AN_MRT_BatchStats();
            string filePath;
            int progress;

            foreach (DataRow row in _batchInstance.DataTableOfFilesAndConfigsToTest.Rows)
            {
                if (worker.CancellationPending)
                {
                    worker.ReportProgress(0);
                    doWorkEventArgs.Cancel = true;
                    return;
                }

                // The Path column holds BatchFileCellInfo, so ToString is relied on to give the
                // file path.
                filePath = row[GetPathIdx()].ToString();

                // A missing file is skipped before the try block, so it does not advance
                // completedCount or report progress.
                if (!File.Exists(filePath))
                    continue;

                try
                {
                    // ThreadAbortException is caught so an aborted run is not logged as an error.
                    // The runtime raises it again at the end of the catch block, but the finally
                    // block still reports progress.
                    try
                    {
                        _batchInstance.ProcessFile(
                            row,
                            combinedOutputDirectory,
                            filePath,
                            worker,
                            doWorkEventArgs);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception err)
                    {
                        // Other exceptions are logged to AppDir and the loop moves on to the next
                        // row.
                        FileIO.LogAllExceptionMessage(err, false, AppDir);
                    }
                }
                finally
                {
                    // Runs whether ProcessFile succeeded or threw, so each existing file moves the
                    // progress bar forward once.
                    completedCount++;
                    progress = (int)(completedCount / totalCount * 100);
                    worker.ReportProgress(progress);
                }
            }

            FileIO.Write(BioCtsMrtNames.ConformanceBatchSummaryFilePath(combinedOutputDirectory),
                _mrtBatchStatSummaryReport.ReportSummary(), true);

            // Finish time used by BatchPostTest to compute the test duration.
            _batchInstance.Time.Finish = DateTime.Now;
        }

        /// <summary>
        /// Expects 0 to 100. The taskbar takes 0 to 1, so 45 becomes 0.45, and 0 hides the taskbar
        /// indicator.
        /// </summary>
        private void BatchProgressBars(int value)
        {
            _batchInstance.UiElements.ProgressBar.Value = value;
            TaskbarItemInfo.ProgressValue = value / 100.0;
            TaskbarItemInfo.ProgressState = value == 0
                                                ? TaskbarItemProgressState.None
                                                : TaskbarItemProgressState.Normal;
        }

        /// <summary>
        /// DataTable.Clear removes only the rows, so the configuration columns stay. Statistics are
        /// reset including the loaded-file counts.
        /// </summary>
        private void BatchRemoveFiles()
        {
            _batchInstance.UiElements.BatchOutput.Text = string.Empty;

            ClearStatLabels();

            _batchInstance.FilePathsLoaded = new List<string>();
            _batchInstance.DataTableOfFilesAndConfigsToTest.Clear();

            Batch_Buttons_Preload();
            ResetBatchFileStats(true);
        }

        /// <summary>
        /// Checks for a running test, locks the other tabs and clears old results before starting.
        /// If no configurations are selected, it alerts the user, restores the buttons and tabs,
        /// and never starts the worker.
        /// </summary>
        private void BatchRunTest()
        {
            if (!BatchPreTest())
                return;

            UI.DisableElement(TabOptions);
            UI.DisableElement(TabEdit);

            BatchClearResults();
            Batch_Buttons_Loaded_Testing();

            // Second busy check right before RunWorkerAsync, which would throw on a busy worker.
            if (_batchInstance.FileTesterBgw.IsBusy)
                return;

            if (SelectedConfigurations.Count == 0)
            {
                AlertUserNoValidConfigurationsSelected();
                Batch_Buttons_Loaded_PostTest();

                UI.EnableElement(TabOptions);
                UI.EnableElement(TabBatchTest);
                UI.EnableElement(TabEdit);

                return;
            }

            SetUserMessage("Testing Batch Files...", UI.ProcessingColorLight, Colors.White);
            _batchInstance.FileTesterBgw.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the wait cursor, asks the worker to stop, and records the finish time here so the
        /// elapsed time reflects the stop.
        /// </summary>
        private void BatchStopTest()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            Batch_Buttons_Loaded_PostTest();

            // attempt to stop if the doWork method is running
            _batchInstance.FileTesterBgw.Kill();

            _batchInstance.Time.Finish = DateTime.Now;

            UI.EnableElement(TabOptions);
            UI.EnableElement(TabBatchTest);
            UI.EnableElement(TabEdit);
        }

        private bool BatchCellColumnIndexOutOfBounds()
        {
            // -1, meaning no selection, and a selection beyond the current columns both count as
            // out of bounds.
            var idx = GetSelectedCellColumnIndex();

            return idx < 0 || idx >= _batchInstance.DataTableOfFilesAndConfigsToTest.Columns.Count;
        }
        private bool BatchCellRowIndexOutOfBounds()
        {
            // Guards against no selection and against a grid selection that no longer matches a
            // row in the DataTable.
            var idx = GetSelectedCellRowIndex();

            return idx < 0 || idx >= _batchInstance.DataTableOfFilesAndConfigsToTest.Rows.Count;
        }

        protected void RefreshStatGrid()
        {
            // Dispatcher.Invoke lets this be called from a worker thread while the grid is updated
            // on the UI thread.
            Dispatcher.Invoke(() => DgBatchStats.ItemsSource = _dtStats.AsDataView());
        }

        #endregion File Input Tab
    }
}
