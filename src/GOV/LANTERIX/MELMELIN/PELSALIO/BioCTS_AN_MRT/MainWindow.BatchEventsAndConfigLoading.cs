/*
 * Runs the main window's batch testing and configuration loading. Dropped or chosen paths are
 * expanded to files and added once each to the batch table for the ticked configurations, and the
 * results are summed per configuration in a statistics grid. Configurations come from a file read
 * by background workers. SetConfigsAndUpdateGui rebuilds the checkbox panel and the editor combo
 * box, and SelectedConfigurations reads back which boxes are ticked. ApplyOptions copies the
 * option controls into settings and testing options, while InitializeOptions does the reverse at
 * start-up and wires the workers. previousTabStatus carries tab state between the disable and
 * restore steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Forms = System.Windows.Forms;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Properties;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Exceptions;


namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    public partial class MainWindow
    {
        #region ================= GETTERS / SETTERS / CONSTRUCTORS / DESTRUCTORS =================

        /// <summary>
        /// Folder for conformance results, placed under the current output directory, so it follows
        /// any change ApplyOptions makes to OutputDirectoryPath.
        /// </summary>
        private static string CombinedOutputDir { get { return Path.Combine(OutputDirectoryPath, ConformanceResultsDirectoryName); } }


        /// <summary>          
        /// This version adds the first level files in a given list of folders.
        /// Response filling does not occur in the Gui.
        /// </summary>
        /// <param name="fileList"> Files; first-level files within any folders are added to this list </param>
        public static List<string> GetFilePathsAndFirstLevelDirFilePaths(string[] fileList)
        {
            // Input order is kept, and a null input gives an empty list rather than null, so
            // callers can pass dropped data straight in.
            var newList = new List<string>();
            if(fileList == null)
            {
                return newList;
            }
            foreach(var path in fileList)
            {
                // A folder contributes only its top-level files, as full paths; subfolders are not
                // walked into. A folder holding a.txt and sub\b.txt adds only a.txt.
                if(FileIO.IsDirectoryAndExists(path))
                {
                    newList.AddRange(Directory.GetFiles(path).Select(Path.GetFullPath));
                }
                else if(FileIO.IsValidFilePath(path, null))
                {
                    // File paths are added exactly as given, not normalised, unlike the expanded
                    // folder entries; paths that are neither an existing folder nor a valid file
                    // are dropped.
                    newList.Add(path);
                }
            }
            return newList;
        }


        private static string GetPercentage(int numerator, int denominator)
        {
            // The cast makes this a floating-point division, so a zero denominator does not throw;
            // 0/0 gives NaN and n/0 gives infinity, and both are formatted as text.
            var percent = (double) numerator / denominator;
            // The format multiplies by 100 and keeps two decimals in brackets, so 8 of 10 gives
            // "(80.00%)".
            return string.Format("({0:0.00%})", percent);
        }


        /// <summary>
        /// Gets/Sets the ConfigurationPath value in the application settings.
        /// </summary>
        public string ConfigurationPath
        {
            get
            {
                // File.Exists is false for null, empty or missing paths, so any of these falls
                // back to the controller's default path.
                var path = Settings.Default.ConfigurationPath;
                return File.Exists(path) ? path : Controller.DefaultConfigurationPath;
            }
            set
            {
                Settings.Default.ConfigurationPath = value;
                // Saving on every set persists the choice at once, rather than waiting for the
                // application to exit.
                Settings.Default.Save();
            }
        }
        public List<MrtConfig> SelectedConfigurations
        {
            get
            {
                // Reads the ticked boxes from the panel that UpdateCheckBoxConfigs puts first in
                // the grid. When that first child is the "no valid configurations" label, the cast
                // below gives null and the result is empty.
                if(GridConfigsSelected == null || GridConfigsSelected.Children.Count == 0)
                {
                    return new List<MrtConfig>();
                }
                var gridChildren = GridConfigsSelected.Children[0] as StackPanel;
                if(gridChildren == null || gridChildren.Children.Count == 0)
                {
                    return new List<MrtConfig>();
                }
                var toReturn = gridChildren.Children.OfType<CheckBox>().Where(cb =>
                    {
                        var isChecked = cb.IsChecked;
                        return isChecked.GetValueOrDefault() && isChecked.HasValue;
                    }).Select(cb => cb.Content).ToList();
                // Ticked checkbox captions are matched against each valid configuration's
                // GetName(true), and the result follows the order of ValidConfigsInFile, not the
                // order of the checkboxes.
                return ValidConfigsInFile.Where(c => toReturn.Contains(c.GetName(true))).ToList();
            }
        }


        // Setup Gui for configurations fro ConfigFile.
        public void SetConfigsAndUpdateGui(List<MrtConfig> listConfig)
        {
            // The checkbox panel must be rebuilt before the combo box, because
            // UpdateComboBoxConfigs reads SelectedConfigurations, which comes from those
            // checkboxes. A null list is treated as empty, so both views show the no-configuration
            // state.
            ValidConfigsInFile = listConfig ?? new List<MrtConfig>();
            UpdateCheckBoxConfigs();
            UpdateComboBoxConfigs();
        }


        #endregion ============= End GETTER/SETTERS/Constructors/Destructors ================




        #region ==================== Batch EVENTS ==========================================


        private void SetBatchFiles(IEnumerable<string> fileList, bool alertInvalidConfig = true)
        {
            // With no ticked configuration, no file is added; the stats are still refreshed and
            // the wait cursor is cleared on this early return.
            Mouse.OverrideCursor = Cursors.Wait;
            if(!SelectedConfigurations.Any())
            {
                if(alertInvalidConfig)
                {
                    AlertUserNoValidConfigurationsSelected();
                }
                UpdateBatchFileStats();
                Mouse.OverrideCursor = null;
                return;
            }

            // Rows.Contains looks the path up by the table's primary key, so a file already listed
            // is skipped. The row-count check short-circuits that lookup on an empty table. The
            // Where filter is evaluated lazily item by item during the loop.
            foreach(var path in fileList.ToList().Where(path => _batchInstance.DataTableOfFilesAndConfigsToTest.Rows.Count == 0 || !_batchInstance.DataTableOfFilesAndConfigsToTest.Rows.Contains(path)))
            {
                _batchInstance.FilePathsLoaded.Add(path);
                NewBatchDataRow(path);
            }

            // Stats and button states are refreshed once after all additions, not per file.
            UpdateBatchFileStats();
            Batch_Buttons_Loaded_Untested();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Leaves the foreground colour as the previous message set it; the three-colour overload
        /// below also replaces the font colour.
        /// </summary>
        private void SetUserMessage(string message, Color backgroundColor)
        {
            _batchInstance.UiElements.UserMessage.Content = message;
            _batchInstance.UiElements.UserMessage.Background = new SolidColorBrush(backgroundColor);
        }

        private void SetUserMessage(string message, Color backgroundColor, Color fontColor)
        {
            _batchInstance.UiElements.UserMessage.Content = message;
            _batchInstance.UiElements.UserMessage.Background = new SolidColorBrush(backgroundColor);
            _batchInstance.UiElements.UserMessage.Foreground = new SolidColorBrush(fontColor);
        }



        /// <summary> This function updates the displayed statistics for a given datagrid. </summary>
        private void UpdateBatchFileStats()
        {
            // A missing stats table gets one reset attempt; if it is still null, or nothing is
            // ticked, the grid is left untouched.
            if(_dtStats == null)
            {
                ResetBatchFileStats(true);
            }
            if(_dtStats == null)
            {
                return;
            }
            if(!SelectedConfigurations.Any())
            {
                return;
            }

            // Each file-table column other than the path maps to the stats column one place to the
            // right. With a stats table of 3 columns, ordinal 1 maps to index 2 and is updated,
            // while ordinal 2 maps to index 3 and ends the loop.
            foreach(DataColumn col in _batchInstance.DataTableOfFilesAndConfigsToTest.Columns)
            {
                var sIdx = col.Ordinal;
                if(sIdx == GetPathIdx())
                {
                    continue;
                }
                var cIdx = sIdx + 1;
                if(cIdx >= _dtStats.Columns.Count)
                {
                    break;
                }
                UpdateBatchFileStats(cIdx);
            }
            // Each call to the single-column overload also refreshes the grid; this final refresh
            // covers the case where no column was updated.
            RefreshStatGrid();
        }


        /// <summary> This function updates the displayed statistics for a single configuration column. </summary>
        /// <param name="cIdx">Specifies the column of the datagrid to update</param>
        private void UpdateBatchFileStats(int cIdx)
        {
            if(_dtStats == null)
            {
                ResetBatchFileStats(true);
            }
            if(_dtStats == null)
            {
                return;
            }
            // Column 0 is never written, and an index past the last column is ignored instead of
            // throwing.
            if(cIdx < 1 || cIdx >= _dtStats.Columns.Count)
            {
                return;
            }
            var col = _dtStats.Columns[cIdx];
            BatchStats configStats;
            // Stats are looked up by the stats column's name, so a column with no matching
            // BatchStats entry is skipped silently.
            if(!_batchInstance.BatchStats.TryGetValue(col.ColumnName, out configStats))
            {
                return;
            }
            // Each row's position selects the statistic it shows: row n receives the stat whose
            // eBatchStatType value is n. A row whose position matches none of the cases keeps its
            // old value.
            var rIdx = 0;
            foreach(DataRow row in _dtStats.Rows)
            {
                switch(rIdx)
                {
                    case (int)eBatchStatType.FilesLoaded:
                        row[cIdx] = configStats.Stats[eBatchStatType.FilesLoaded].GetNew();
                        break;
                    case (int)eBatchStatType.FilesPassing:
                        row[cIdx] = configStats.Stats[eBatchStatType.FilesPassing].GetNew();
                        break;
                    case (int)eBatchStatType.FilesFailing:
                        row[cIdx] = configStats.Stats[eBatchStatType.FilesFailing].GetNew();
                        break;
                    case (int)eBatchStatType.TraditionalFilesLoaded:
                        row[cIdx] = configStats.Stats[eBatchStatType.TraditionalFilesLoaded].GetNew();
                        break;
                    case (int)eBatchStatType.TraditionalFilesPassing:
                        row[cIdx] = configStats.Stats[eBatchStatType.TraditionalFilesPassing].GetNew();
                        break;
                    case (int)eBatchStatType.TraditionalFilesFailing:
                        row[cIdx] = configStats.Stats[eBatchStatType.TraditionalFilesFailing].GetNew();
                        break;
                    case (int)eBatchStatType.XmlFilesLoaded:
                        row[cIdx] = configStats.Stats[eBatchStatType.XmlFilesLoaded].GetNew();
                        break;
                    case (int)eBatchStatType.XmlFilesPassing:
                        row[cIdx] = configStats.Stats[eBatchStatType.XmlFilesPassing].GetNew();
                        break;
                    case (int)eBatchStatType.XmlFilesFailing:
                        row[cIdx] = configStats.Stats[eBatchStatType.XmlFilesFailing].GetNew();
                        break;
                }
                rIdx++;
            }
            RefreshStatGrid();
        }


        private void UpdateSingleFileStatLabels(Report report)
        {
            // A null report leaves every label showing the previous file's numbers.
            if(report == null)
            {
                return;
            }
            _batchInstance.UiElements.IndividualFileNumberOfTotal.Content = report.TotalNumberOfTests;
            _batchInstance.UiElements.IndividualFileNumberOfOk.Content = report.NumberOfPassingTests;
            _batchInstance.UiElements.IndividualFileNumberOfMessage.Content = report.NumberOfMessageTests;
            _batchInstance.UiElements.IndividualFileNumberOfWarn.Content = report.NumberOfWarningTests;
            _batchInstance.UiElements.IndividualFileNumberOfError.Content = report.NumberOfErrorTests;
            _batchInstance.UiElements.IndividualFileNumberOfCriticalError.Content = report.NumberOfCriticalTests;

            // Every percentage uses the report's total as its denominator; with 10 tests and 2
            // warnings, the warning label shows "(20.00%)".
            var numOfTotal = report.TotalNumberOfTests;

            _batchInstance.UiElements.IndividualFilePercentOk.Content = GetPercentage(report.NumberOfPassingTests, numOfTotal);
            _batchInstance.UiElements.IndividualFilePercentMessage.Content = GetPercentage(report.NumberOfMessageTests, numOfTotal);
            _batchInstance.UiElements.IndividualFilePercentWarn.Content = GetPercentage(report.NumberOfWarningTests, numOfTotal);
            _batchInstance.UiElements.IndividualFilePercentError.Content = GetPercentage(report.NumberOfErrorTests, numOfTotal);
            _batchInstance.UiElements.IndividualFilePercentCriticalError.Content = GetPercentage(report.NumberOfCriticalTests, numOfTotal);
        }

        #endregion ================== End BATCH EVENTS ========================================



        #region ==================== Xaml Events ==========================================


        public void DgBatchFilesTrad_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Cancels the menu unless a right-click on a cell just set the flag, so right-clicking
            // headers or empty grid space shows no menu. The flag is cleared after every opening,
            // so each menu needs a fresh cell right-click.
            if(!_rightClickedRowTrad)
            {
                var control = e.Source as FrameworkElement;
                if(control != null)
                {
                    e.Handled = true;
                }
            }
            _rightClickedRowTrad = false;
        }


        private void BtnBatchAddFiles_Click(object sender, RoutedEventArgs e)
        {
            BatchOpenDialog(false);
        }


        private void BtnBatchClearResults_Click(object sender, RoutedEventArgs e)
        {
            BatchClearResults();
        }


        private void BtnBatchOpenFiles_Click(object sender, RoutedEventArgs e)
        {
            BatchOpenDialog(true);
        }


        private void BtnBatchRemoveFiles_Click(object sender, RoutedEventArgs e)
        {
            BatchRemoveFiles();
        }


        private void BtnBatchSearchOutput_Click(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }


        private void BtnBatchStopTesting_Click(object sender, RoutedEventArgs e)
        {
            BatchStopTest();
        }


        private void BtnBatchTestFiles_Click(object sender, RoutedEventArgs e)
        {
            BatchRunTest();
        }


        private void Button_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs whenever a button's IsEnabled flips, so the dimmed look follows every enable or
            // disable.
            UI.DimElement((UIElement)sender);
        }


        private void ContextMenuOpenInEditor_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            OpenInEditor();
        }


        private void ContextMenuOpenResultFolderTrad_Click(object sender, RoutedEventArgs e)
        {
            // The event is marked handled only when a MenuItem raised it, but the results folder
            // opens either way.
            var menuItem = sender as MenuItem;
            if(menuItem != null)
            {
                e.Handled = true;
            }
            ContextMenuOpenResultsFolder();
        }


        private void ContextMenuOpenResultsTrad_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if(menuItem != null)
            {
                e.Handled = true;
            }
            // false and true select the text and XML results respectively, matching the two menu
            // entries.
            ContextMenuOpenResults(false);
        }


        private void ContextMenuOpenSourceFolderTrad_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuOpenSourceFolder();
        }


        private void ContextMenuOpenSourceTrad_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuOpenSource();
        }


        private void ContextMenuOpenXmlResultsTrad_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if(menuItem != null)
            {
                e.Handled = true;
            }
            ContextMenuOpenResults(true);
        }


        private void DataGridCell_PreviewMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // The wait cursor covers SelectionChanged, which runs synchronously on the UI thread,
            // and is cleared once it returns.
            e.Handled = true;
            Mouse.OverrideCursor = Cursors.Wait;
            SelectionChanged();
            Mouse.OverrideCursor = null;
        }


        private void DgBatchFileCell_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var control = sender as DataGridCell;
            if(control != null)
            {
                // Setting this flag lets the ContextMenuOpening handler show the menu for this
                // click. Marking the event handled stops the grid's own right-button handling.
                _rightClickedRowTrad = true;
                // The menu acts on SelectedCells[0], so the right-clicked cell becomes the only one.
                DgBatchFiles.UnselectAllCells();
                control.IsSelected = true;
                e.Handled = true;
            }
        }


        private void DgBatchFilesCell_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The event is always marked handled, but only a left-button double-click opens the
            // editor.
            if(e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            OpenInEditor();
        }


        private void DgBatchFiles_Drop(object sender, DragEventArgs e)
        {
            // Dropped folders are expanded to their top-level files before being passed on; a drop
            // with no file list passes null, which becomes an empty list.
            var fileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            DgBatchFiles_Dropped(GetFilePathsAndFirstLevelDirFilePaths(fileList));
        }


        private void DgBatchFiles_PreviewDragEnter(object sender, DragEventArgs e)
        {
            var fileList = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            // Shows the copy cursor only when the dragged data is a file drop; anything else is
            // refused.
            e.Effects = fileList == null ? DragDropEffects.None : DragDropEffects.Copy;
        }


        private void FileTesterBgwDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, and the worker is passed along so the batch process can
            // report progress and check for cancellation.
            BatchProcess((BackgroundWorker)sender, e);
        }


        private void FileTesterBgwProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the thread that started it, so the progress bars can
            // be updated directly.
            BatchProgressBars(e.ProgressPercentage);
        }


        private void FileTesterBgwRunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Mouse.OverrideCursor = null;
            // Clears the wait cursor set when the test started, then hands control to the
            // post-test steps.
            BatchPostTest();
        }


        private void LogLoaderBgwDoWork(object sender, DoWorkEventArgs e)
        {
            // The log path arrives as the worker argument; it is loaded here off the UI thread and
            // displayed once the worker completes.
            LoadLog((string)e.Argument);
        }


        private void LogLoaderBgwRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DisplayLog();
        }

        #endregion ================== End Xaml Events ========================================


        #region ==================== Options ==========================================


        private void ApplyOptions()
        {
            // Changes made before the window has loaded are ignored, because the labels and
            // controls used below may not exist yet.
            if(!IsLoaded)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            SetConfigurationPathLabels();
            SetEditorSelectedConfigLabel();
            EditorClear();
            // Each checkbox is copied only when it has a value, so an indeterminate box keeps the
            // previous setting.
            if(ChkReportMRTSummaries.IsChecked.HasValue)
            {
                ReportMrtSummaries = ChkReportMRTSummaries.IsChecked.Value;
            }
            if(ChkDisplayFolder.IsChecked.HasValue)
            {
                DisplayFolderAfterTest = ChkDisplayFolder.IsChecked.Value;
            }
            if(ChkDisplayFolderMin.IsChecked.HasValue)
            {
                DisplayFolderMinimized = ChkDisplayFolderMin.IsChecked.Value;
            }
            // Text output is always on; only XML output can be switched.
            TextOutputOption = true;
            if(ChkXmlOutput.IsChecked.HasValue)
            {
                XmlOutputOption = ChkXmlOutput.IsChecked.Value;
            }
            if(ErrorsOnly.IsChecked.HasValue)
            {
                DisplayErrorsOnly = ErrorsOnly.IsChecked.Value;
            }
            if(ChkRunLevel2Tests.IsChecked.HasValue)
            {
                RunLevel2Tests = ChkRunLevel2Tests.IsChecked.Value;
            }
            // The level-2 test set is included or excluded to match the checkbox, mirroring the
            // same step in InitializeOptions.
            if(!RunLevel2Tests)
            {
                TestingOptions.ExcludeTestLevel(eLevel.LEVEL2);
            }
            else
            {
                TestingOptions.IncludeTestLevel(eLevel.LEVEL2);
            }

            MrtOutputDirectoryPath = TxtMrtOutputDirectory.Text;
            OutputDirectoryPath = TxtOutputDirectory.Text;
            Mouse.OverrideCursor = null;
            // Variables are reinitialised last, after the new output paths have been stored.
            InitializeVariables();
        }


        /// <summary> Starts reading the configuration file; on a parse failure disables the displayed tabs. </summary>
        protected void CheckConfigStatus()
        {
            try
            {
                // On the success path the wait cursor and status label stay as they are; the
                // reader worker and its completion handler take over from here.
                Mouse.OverrideCursor = Cursors.Wait;
                UpdateConfigurationStatusLabel("Checking Configuration Path...");
                if(File.Exists(configFilePath))
                {
                    UpdateConfigurationStatusLabel("Reading Configuration File...");
                    // The text box's old value is kept before it is overwritten, so it can be
                    // restored later.
                    previousConfigPath = TxtConfigurationPath.Text;
                    TxtConfigurationPath.Text = configFilePath;
                    _optionsConfigFileReader.RunWorkerAsync();
                }
                else
                {
                    // No worker starts for a missing file, so the controls are restored here.
                    ElementsEnableAfterConfigFileLoadCancel();
                    CleanUpAfterConfigLoad(previousTabStatus);
                }
            }
            catch(XmlDocumentMissingRootElementException ex)
            {
                // On a parse failure the failing path is still stored and saved, the configuration
                // list is emptied, and both the batch and editor tabs are disabled until a
                // readable file is loaded.
                UI.AlertUser("Cannot Parse MRT Files", "Unable to parse the MRT configuration file or the referenced MRT file: " + ex.Document.DocumentPath);
                TxtConfigurationPath.Text = configFilePath;
                ConfigurationPath = configFilePath;
                SetConfigsAndUpdateGui(null);
                TabBatchTest.IsEnabled = TabEdit.IsEnabled = false;
            }
        }


        protected bool CheckForMrtErrors(out string mrtErrorPath)
        {
            // Returns true with a null path when no reader exists. It returns true with a log path
            // when the reader recorded any MRT exception, and false only when a reader exists with
            // zero exceptions.
            mrtErrorPath = null;
            if(MrtReader == null)
            {
                return true;
            }
            if(MrtReader.ErrorReporter.MrtExceptionLog.TotalMrtExceptions != 0)
            {
                // The log path is built as <setting name>_<config file name without
                // extension>_<UTC timestamp>.txt inside the configuration folder of the MRT output
                // directory. For C:\cfg\site.xml, the middle part is "site".
                mrtErrorPath = Path.Combine(Path.Combine(Controller.MrtOutputDirectory, ConfigurationDirectoryName), string.Format("{0}_{1}_{2}{3}", Settings.Default.MrtErrorFileName, Path.GetFileNameWithoutExtension(MrtReader.ConfigurationFilePath), FileIO.TimeStampFilesUtc, ".txt"));
                return true;
            }
            return false;
        }


        protected void CleanUpAfterConfigLoad(bool configLoadedAndPassed)
        {
            // Ends a configuration load whatever its outcome: it clears the cursor, shows a pass
            // or fail status, and re-enables the options grid. It does not touch the tabs.
            Mouse.OverrideCursor = null;
            UpdateConfigurationStatusLabel(GetConfigurationStatusMessage(configLoadedAndPassed), configLoadedAndPassed);
            SetConfigurationPathLabels();
            OptionsGrid.IsEnabled = true;
        }


        protected void ReportMrtSummary()
        {
            // Uses the same file-name scheme as the error log, but takes the configuration name
            // from the path text box and the summary file-name setting.
            var mrtSummaryPath = Path.Combine(Path.Combine(Controller.MrtOutputDirectory, ConfigurationDirectoryName), string.Format("{0}_{1}_{2}{3}", Settings.Default.MrtSummaryFileName, Path.GetFileNameWithoutExtension(TxtConfigurationPath.Text), FileIO.TimeStampFilesUtc, ".txt"));
            FileOutput.WriteToFile(mrtSummaryPath, MrtReader.AnsiPelsalioMrtSummaryReporter.Summary(), false);
        }

        #endregion ================== End Options ========================================


        #region ==================== Initialize Load ==========================================


        private void ElementsDisableWhileLoadingConfigFile()
        {
            // The batch tab's state is saved before both tabs are disabled. This must run before
            // ElementsEnableAfterConfigFileLoadCancel, which restores both tabs from this one
            // saved value.
            previousTabStatus = TabBatchTest.IsEnabled;
            OptionsGrid.IsEnabled = false;
            TabBatchTest.IsEnabled = TabEdit.IsEnabled = false;
        }


        private void ElementsEnableAfterConfigFileLoadCancel()
        {
            TabBatchTest.IsEnabled = TabEdit.IsEnabled = previousTabStatus;
            OptionsGrid.IsEnabled = true;
        }


        private void InitializeOptions()
        {
            // Each call adds another subscription, so this method should run only once or the
            // handlers would fire repeatedly.
            _optionsConfigFileParser.DoWork += OptionsConfigFileParserDoWork;
            _optionsConfigFileParser.RunWorkerCompleted += OptionsConfigFileParserRunWorkerCompleted;

            _optionsConfigFileReader.DoWork += OptionsConfigFileReaderDoWork;
            _optionsConfigFileReader.RunWorkerCompleted += OptionsConfigFileReaderRunWorkerCompleted;

            LblMrtOutputDirExplain.Text = string.Format("A new folder \"{0}\" will be created in the selected directory", ConfigurationDirectoryName);
            LblOutputDirExplain.Text = string.Format("A new folder \"{0}\" will be created in the selected directory", ConformanceResultsDirectoryName);

            ChkXmlOutput.Content += string.Format(" (Adds a \"{0}\" folder)", "XML Output");
            // Copies the saved settings into the option controls; ApplyOptions later copies them
            // back in the other direction.
            TxtConfigurationPath.Text = ConfigurationPath;
            TxtOutputDirectory.Text = OutputDirectoryPath;
            TxtMrtOutputDirectory.Text = MrtOutputDirectoryPath;

            ChkDisplayFolder.IsChecked = DisplayFolderAfterTest;
            ChkDisplayFolderMin.IsChecked = DisplayFolderMinimized;
            ChkXmlOutput.IsChecked = XmlOutputOption;
            ErrorsOnly.IsChecked = DisplayErrorsOnly;
            ChkReportMRTSummaries.IsChecked = ReportMrtSummaries;
            ChkRunLevel2Tests.IsChecked = RunLevel2Tests;

            if(!RunLevel2Tests)
            {
                TestingOptions.ExcludeTestLevel(eLevel.LEVEL2);
            }
            else
            {
                TestingOptions.IncludeTestLevel(eLevel.LEVEL2);
            }
        }


        private void SetConfigurationPathLabels()
        {
            // Paths longer than 35 characters are cut to their first 32 characters plus "...",
            // which is 35 characters in all. A 50-character path shows its first 32 characters,
            // with the full path in the tooltip.
            var useAbbreviated = (ConfigurationPath.Length > 35);
            var pathToShow = useAbbreviated ? ConfigurationPath.Substring(0, 32) + "..." : ConfigurationPath;
            SbarEditConfigurationPath.ToolTip = useAbbreviated ? ConfigurationPath : string.Empty;

            SbarBatchConfigurationPath.Inlines.Clear();
            SbarBatchConfigurationPath.Inlines.Add(pathToShow);
            SbarEditConfigurationPath.Inlines.Clear();
            SbarEditConfigurationPath.Inlines.Add(pathToShow);

            // Both status-bar links point at the full path. The Uri constructor throws when the
            // path is not absolute.
            SbarBatchConfigurationPath.NavigateUri = new Uri(ConfigurationPath);
            SbarEditConfigurationPath.NavigateUri = new Uri(ConfigurationPath);
            SbarBatchConfigurationPath.ToolTip = (useAbbreviated ? ConfigurationPath : string.Empty);
            SbarEditConfigurationPath.ToolTip = (useAbbreviated ? ConfigurationPath : string.Empty);
        }


        private void SetEditorSelectedConfigLabel()
        {
            // Shows "None selected" when the editor has no configuration, for example when the
            // combo box's first entry is unticked.
            SbarEditorSelectedConfigurationName.Content = string.Format("Selected Configuration: {0}", _selectedConfig == null ? "None selected" : _selectedConfig.GetName(true));
        }


        private void SetVersionLabels()
        {
            // The batch and editor status bars receive the same version text.
            SbarVersion.Content = SbarEditorVersion.Content = string.Format("Version: {0}", GetVersion());
        }


        private void UpdateCheckBoxConfigs()
        {
            // The grid is emptied first, so its first child is either the warning label or the new
            // checkbox panel. SelectedConfigurations relies on that first child.
            GridConfigsSelected.Children.Clear();
            if(!ValidConfigsInFile.Any())
            {
                GridConfigsSelected.Children.Add(new Label
                {
                    Content = "No valid configurations are present in the specified configuration file.",
                    Foreground = new SolidColorBrush(UI.FailingColor),
                    FontWeight = FontWeights.Bold,
                });
                ConfigsSelectAll.Visibility = Visibility.Collapsed;
                ConfigsDeselectAll.Visibility = Visibility.Collapsed;
            }

            // The panel is still added when the list is empty, but it goes after the label, so the
            // label stays first in the grid.
            StackPanelOptionsConfigs = new StackPanel
            {
                Orientation = Orientation.Vertical
            };
            foreach(var c in ValidConfigsInFile)
            {
                var name = c.GetName(true);
                CheckBox cb = new CheckBox
                {
                    Name = name,
                    Content = name,
                    IsChecked = true,
                    IsEnabled = true,
                };
                cb.Checked += cb_CheckedChanged;
                cb.Unchecked += cb_CheckedChanged;
                StackPanelOptionsConfigs.Children.Add(cb);
            }
            Grid.SetColumn(StackPanelOptionsConfigs, 0);
            Grid.SetRow(StackPanelOptionsConfigs, 0);
            GridConfigsSelected.Children.Add(StackPanelOptionsConfigs);
            // Select All and Deselect All appear only when there are at least two configurations.
            // With none, they stay collapsed, as set above.
            ConfigsSelectAll.Visibility = ConfigsDeselectAll.Visibility = ValidConfigsInFile.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            // These checks read SelectedConfigurations, so they must run after the panel has been
            // added to the grid.
            ConfigsSelectAll.IsEnabled = !(ValidConfigsInFile.Count == SelectedConfigurations.Count);
            ConfigsDeselectAll.IsEnabled = !(SelectedConfigurations.Count == 0);
            SetupDataGrid();
        }


        private void UpdateComboBoxConfigs()
        {
            var configNames = ValidConfigsInFile.Select(c => c.GetName(true)).ToList();
            ComboBoxEditorSelectedCts.ItemsSource = configNames;
            ComboBoxEditorSelectedCts.SelectedIndex = 0;
            // The editor's configuration is searched among the ticked configurations only, so an
            // unticked first entry leaves _selectedConfig null.
            _selectedConfig = SelectedConfigurations.FirstOrDefault(c => c.GetName(true) == ComboBoxEditorSelectedCts.SelectedItem as string);
            EditorClear();
            SetEditorSelectedConfigLabel();
            UI.EnableElement(ComboBoxEditorSelectedCts);
        }
        #endregion ================== End Initialize Load ========================================

    }
}
