/*
 * Builds the main window and drives the traditional-transaction editor through a set of
 * BackgroundWorkers. Opening a file stores the path in _pathInEditor and starts the loader worker.
 * Edits made through the toolbar and the record, field and item templates set ModifiedInEditor and
 * then start the auto-fix worker, which retests. The status label and result dot read the shared
 * fields _loadedCts and _selectedConfig, and most handlers return early when _loadedCts is null.
 * Command-line paths are handed to the Batch table only after Loaded, once the window's variables
 * are initialised.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Input;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Classes;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    /// <summary>
    /// The constructor, the fields and workers, the editor's file handling and the handlers of
    /// the editor toolbar, the record templates and the editor drop area.
    /// </summary>
    public partial class MainWindow
    {
        private readonly BatchInstance _batchInstance = new BatchInstance();

        /// <summary>
        /// Each step has its own worker so the IsBusy checks below can refuse to start a step whose
        /// worker is still running, because RunWorkerAsync throws InvalidOperationException on a
        /// busy BackgroundWorker.
        /// </summary>
        private readonly BackgroundWorker
            _bgwEditorFileTester = new BackgroundWorker(),
            _bgwEditorFileParser = new BackgroundWorker(),
            _bgwEditorFileLoader = new BackgroundWorker(),
            _bgwEditorHash = new BackgroundWorker(),
            _bgwEditorAutoFix = new BackgroundWorker(),
            _optionsConfigFileReader = new BackgroundWorker(),
            _optionsConfigFileParser = new BackgroundWorker();

        /// <summary>
        /// Files or folders (args) go into the Batch table once the window has loaded.
        /// </summary>
        public MainWindow(string[] args)
        {
            // Kept until MainWindow_Loaded, which queues these paths once the window is ready.
            CliArgs = args;
            // Must come first: the named controls used below are null until InitializeComponent
            // has run.
            InitializeComponent();
            Title = "BioCTS AN MRT";
            Width = 1100;
            Height = 800;
            // BatchProgressBars shows the progress on the taskbar too.
            TaskbarItemInfo = new TaskbarItemInfo();

            InitializeOptions();
            InitializeBatch();
            InitializeEditor();
            LblMrtTimestampExplain.Text = "Error logs and summaries carry the UTC time in their names, e.g. " + FileIO.TimeStampFilesUtc;
            LblTimestampExplain.Text = "Each batch test writes into a new folder named by its UTC start time, e.g. " + FileIO.TimeStampFilesUtc;

            // Applies the configurations from the file. The label then reports their count, with a
            // null list counted as 0.
            SetConfigsAndUpdateGui(ValidConfigsInFile);
            UpdateConfigurationStatusLabel(GetConfigurationStatusMessage(ConfigurationInitializedCorrectly), ConfigurationInitializedCorrectly);
            // With no usable configuration the user can reach only Options: the Batch and Edit
            // tabs are disabled and the Options tab is selected.
            if (!ConfigurationInitializedCorrectly)
            {
                // A chained assignment sets both tabs' IsEnabled to false.
                TabBatchTest.IsEnabled = TabEdit.IsEnabled = false;
                ChangeTab(BioCtsTab.Options);
            }

            // Preview events reach the window before the focused control, so these keys work
            // wherever the focus is.
            PreviewKeyDown += HandleEscape;
            PreviewKeyDown += HandleSearchNext;
            Loaded += MainWindow_Loaded;
        }

        /// <summary>Level 1 tests run; level 2 as the Options say.</summary>
        public TestingOptions TestingOptions { get; } = new TestingOptions();

        /// <summary>The text box that Search works on: the Batch output.</summary>
        public TextBox CurrentTextToSearch
        {
            get { return TxtBatchOutput; }
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Variables and Batch buttons are set up before any command-line paths are added, so
            // the drop handler runs on a prepared Batch tab.
            InitializeVariables();
            Batch_Buttons_Preload();
            if (CliArgs != null && CliArgs.Length > 0)
            {
                // Command-line paths go through the same handler as files dropped on the Batch
                // table.
                DgBatchFiles_Dropped(GetFilePathsAndFirstLevelDirFilePaths(CliArgs));
            }
        }

        public void ChangeTab(BioCtsTab tab)
        {
            // The enum's numeric value is used directly as the tab index, so the BioCtsTab members
            // must follow the tab order of TabControl.
            TabControl.SelectedIndex = (int)tab;
        }

        /// <summary>
        /// One Search window serves the whole session; it only hides when closed, so once loaded
        /// it stays open and OverrideQuery shows it again.
        /// </summary>
        private void StartSearch()
        {
            // The window is built and TextFound is subscribed only on the first call. Later calls
            // reuse the window, so the handler is never attached twice.
            if (_search == null)
            {
                _search = new Search(CurrentTextToSearch) { Owner = this };
                _search.TextFound += Dlg_TextFound;
            }
            // Re-set on every call, so the window always searches the box CurrentTextToSearch
            // returns now.
            _search.BoxToSearch = CurrentTextToSearch;
            // Search.IsOpen is read on the type. When the window is already showing, its query is
            // overridden instead of opening it again.
            if (Search.IsOpen) _search.OverrideQuery();
            else _search.ShowIfPossible();
        }

        /// <summary>Minimizing the output folder applies only when it is shown.</summary>
        private void CheckAllowedOptions()
        {
            // IsChecked is bool?, so == true treats null (indeterminate) the same as unchecked.
            ChkDisplayFolderMin.IsEnabled = ChkDisplayFolder.IsChecked == true;
        }

        private string GetConfigurationStatusMessage(bool configLoadedAndPassed)
        {
            // For example, a list of three gives "Configuration file loaded: 3 valid
            // configuration(s).", and a null list gives 0.
            return configLoadedAndPassed
                ? string.Format("Configuration file loaded: {0} valid configuration(s).", ValidConfigsInFile == null ? 0 : ValidConfigsInFile.Count)
                : "The configuration file could not be used: errors were found in the configuration or MRT files.";
        }

        #region Editor status

        private void SetupStatusLabel()
        {
            // Fixed styling is set once here. ResetStatusLabel, which is also called on later
            // clears, only changes the content and the colours.
            LblOverallResults.FontWeight = FontWeights.Bold;
            LblOverallResults.HorizontalContentAlignment = HorizontalAlignment.Center;
            ResetStatusLabel();
        }

        private void ResetStatusLabel()
        {
            LblOverallResults.Content = "No file loaded.";
            LblOverallResults.Background = Brushes.Transparent;
            LblOverallResults.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Shows what the editor is doing; null shows the loaded file's overall result.
        /// </summary>
        private void UpdateEditorConfigurationStatusLabel(string message)
        {
            // Three cases. No message and no file resets to "No file loaded.". A message is shown
            // on the processing colour. No message with a file loaded shows PASS or FAIL.
            if (message == null && _loadedCts == null)
            {
                ResetStatusLabel();
                return;
            }
            // White text serves both the message and the result backgrounds; ResetStatusLabel
            // turns it back to black.
            LblOverallResults.Foreground = Brushes.White;
            if (message != null)
            {
                LblOverallResults.Content = message;
                LblOverallResults.Background = new SolidColorBrush(UI.ProcessingColorLight);
                return;
            }
            // The result is worked out again each time from a new Report. For example, "FAIL:
            // a.an2 tested against Cfg1" appears on the failing colour, and "(none)" stands in
            // when no configuration is selected.
            var pass = EditorFilePasses();
            LblOverallResults.Content = string.Format("{0}: {1} tested against {2}", pass ? "PASS" : "FAIL",
                FileIO.GetFileNameFromPath(_loadedCts.FileUnderTestPath), _selectedConfig == null ? "(none)" : _selectedConfig.GetName());
            LblOverallResults.Background = new SolidColorBrush(pass ? UI.PassingColorLight : UI.FailingColor);
        }

        /// <summary>A coloured dot beside the transaction results: pass or fail.</summary>
        private void SetTransactionHeaderImage()
        {
            var pass = EditorFilePasses();
            // A radius of 7 centred at (8, 8) spans 1 to 15 on both axes, so the dot fits a 16 by
            // 16 box. The pen is null, so only the fill is drawn.
            var dot = new GeometryDrawing(new SolidColorBrush(pass ? UI.PassingColorLight : UI.FailingColor), null,
                new EllipseGeometry(new Point(8, 8), 7, 7));
            ImgTransResult.Source = new DrawingImage(dot);
            ImgTransResult.ToolTip = pass ? "Pass" : "Fail";
        }

        private bool EditorFilePasses()
        {
            // _loadedCts must not be null here. UpdateEditorConfigurationStatusLabel checks it
            // first, but SetTransactionHeaderImage does not.
            return new Report(_loadedCts.FileUnderTestPath, null, _loadedCts.Results).OverallResult == eOverallResult.Pass;
        }

        private void ClearItemsControl(ItemsControl itemsControl)
        {
            // Nulling ItemsSource empties the control without changing the collection it was bound
            // to.
            itemsControl.ItemsSource = null;
        }

        /// <summary>The size of the file on disk.</summary>
        private void UpdateEditorFileSize()
        {
            // With no file loaded the path is null, and File.Exists(null) returns false, so the
            // box is emptied. N0 groups thousands: 1234567 gives "1,234,567 bytes" under an en-US
            // culture.
            var path = _loadedCts == null ? null : _loadedCts.FileUnderTestPath;
            TxtFileSize.Text = File.Exists(path) ? string.Format("{0:N0} bytes", new FileInfo(path).Length) : string.Empty;
        }

        /// <summary>File size now; the two hashes when the hash worker completes.</summary>
        private void RefreshEditorFileInfoBoxes()
        {
            UpdateEditorFileSize();
            // A hash run is not started while the previous one is busy, because starting a busy
            // worker throws.
            if (_loadedCts != null && !_bgwEditorHash.IsBusy)
            {
                _bgwEditorHash.RunWorkerAsync();
            }
        }

        #endregion

        #region Editor file handling

        /// <summary>
        /// Loads, parses and tests the file through the editor workers. <paramref name="fromEditor"/>:
        /// the call comes from the Editor itself; from elsewhere (the Batch tab) the Editor is shown.
        /// </summary>
        private void OpenFileInEditor(string path, bool fromEditor = false)
        {
            // The tab is switched before the checks below, so even a refused open leaves the
            // Editor tab selected.
            if (!fromEditor) ChangeTab(BioCtsTab.TraditionalEditor);
            if (_selectedConfig == null)
            {
                UI.WarnUser("No Configuration Selected", "No configuration was selected. Please select a configuration from the drop down menu.");
                // Each early return resets Mouse.OverrideCursor, so a wait cursor set by the
                // caller does not stay on.
                Mouse.OverrideCursor = null;
                return;
            }
            // PreventXmlFileInEditor alerts the user and resets the cursor itself when it refuses.
            // A busy loader, parser or tester makes the call end silently.
            if (!PreventXmlFileInEditor(path) || _bgwEditorFileLoader.IsBusy || _bgwEditorFileParser.IsBusy || _bgwEditorFileTester.IsBusy)
            {
                Mouse.OverrideCursor = null;
                return;
            }
            // The path reaches the loader through this field, not through a RunWorkerAsync
            // argument, so it has to be set before the worker starts.
            EditorClear();
            _pathInEditor = path;
            UpdateEditorConfigurationStatusLabel(string.Format("LOADING File: {0}...", FileIO.GetFileNameFromPath(path)));
            _bgwEditorFileLoader.RunWorkerAsync();
        }

        /// <summary>True when the file may be opened in the Editor; an XML file is refused.</summary>
        private bool PreventXmlFileInEditor(string path)
        {
            // Returns true only when the check succeeds and the file is not XML. An XML file gets
            // an information box, and an exception during the check is reported and also refuses
            // the file.
            try
            {
                if (!FileIO.FileIsXml(path)) return true;
                UI.AlertUser("XML File", "The Editor opens traditional transactions only. XML files can be tested on the Batch tab.");
            }
            catch (Exception ex)
            {
                FileIO.ReportFileAccessError(path, ex);
            }
            // Both refusals, the XML alert and the access error, end here with the cursor reset.
            Mouse.OverrideCursor = null;
            return false;
        }

        /// <summary>
        /// Fixes the record lengths and 1.003, then retests and refreshes: the auto-fix worker.
        /// </summary>
        private void RetestAndRefreshEditor()
        {
            // A fix already running makes the call end without starting another, so quick
            // successive edits do not queue extra runs.
            if (_loadedCts == null || _bgwEditorAutoFix.IsBusy) return;
            _bgwEditorAutoFix.RunWorkerAsync();
        }

        /// <summary>Overwrites the file after asking; No offers Save As instead.</summary>
        private bool SaveFileWithConfirm()
        {
            if (_loadedCts == null) return false;
            var path = _loadedCts.FileUnderTestPath;
            // Any answer but Yes goes to Save As, and that dialog's result is returned.
            if (UI.QueryUser("Overwrite File", string.Format("Overwrite {0} with the transaction in the Editor? Choose No to save it under another name.", path)) != MessageBoxResult.Yes)
            {
                return EditorSaveDialog();
            }
            // Transaction.Write() serialises the edited transaction. A failed write warns and
            // returns false without refreshing the file info.
            if (!FileIO.Write(path, _loadedCts.Transaction.Write()))
            {
                UI.WarnUser("File Not Saved", string.Format("The file {0} could not be written.", path));
                return false;
            }
            // Size and hashes are refreshed only after a successful write, so they describe the
            // new file.
            RefreshEditorFileInfoBoxes();
            return true;
        }

        #endregion

        #region Editor toolbar

        private void BtnEditorOpen_Click(object sender, RoutedEventArgs e)
        {
            EditorOpenDialog();
        }

        private void BtnEditorSave_Click(object sender, RoutedEventArgs e)
        {
            EditorSaveDialog();
        }

        private void BtnEditorTest_Click(object sender, RoutedEventArgs e)
        {
            if (_loadedCts == null) return;
            // A changed length is fixed (and retested) first when the user agrees.
            if (!CheckIfRecordLengthsNeedUpdating()) EditorTestFile();
        }

        private void BtnEditorReloadFromDisk_Click(object sender, RoutedEventArgs e)
        {
            // fromEditor is true so the tab stays as it is; the path reread is the loaded file's
            // own path.
            if (_loadedCts == null || !ContinueAfterDirtyFilePrompt(true)) return;
            OpenFileInEditor(_loadedCts.FileUnderTestPath, true);
        }

        private void BtnEditorAutoFix_Click(object sender, RoutedEventArgs e)
        {
            RetestAndRefreshEditor();
        }

        /// <summary>
        /// Records by type; OrderBy is stable, so records of one type keep their order, and Type-1,
        /// the lowest type, comes first. The bound list is reordered in place.
        /// </summary>
        private void BtnEditorSortRecords_Click(object sender, RoutedEventArgs e)
        {
            if (_loadedCts == null) return;
            var records = _loadedCts.Transaction.Records;
            var sorted = records.OrderBy(r => r.RecordType).ToList();
            // ToList has already copied the sorted records; OrderBy is lazy, so clearing first
            // would empty its source. Clear and AddRange keep the same list object, so bindings to
            // it stay attached.
            records.Clear();
            records.AddRange(sorted);
            // Each edit handler sets ModifiedInEditor and then starts the auto-fix run, which
            // retests.
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        private void BtnEditorOrganizeRecords_Click(object sender, RoutedEventArgs e)
        {
            if (_loadedCts == null) return;
            // The dialog works on the live record list. Only when it reports Modified is the
            // transaction marked and retested.
            var organizeWindow = new OrganizeCollection(_loadedCts.Transaction.Records) { Owner = this };
            organizeWindow.ShowDialog();
            if (!organizeWindow.Modified) return;
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        private void BtnEditorAddRecord_Click(object sender, RoutedEventArgs e)
        {
            if (_loadedCts == null) return;
            // Null means the prompt was cancelled; "2" is offered as the default.
            var text = TextPrompt.Ask(this, "Add Record", "Type of the record to add (2 to 99):", "2");
            if (text == null) return;
            // Spaces are trimmed: " 14 " is accepted as 14, while "1" and "100" are refused as
            // outside 2 to 99.
            if (!int.TryParse(text.Trim(), out var recordType) || recordType < 2 || recordType > 99)
            {
                UI.AlertUser("Invalid Record Type", string.Format("\"{0}\" is not a record type from 2 to 99.", text));
                return;
            }
            _loadedCts.Transaction.AddRecord(recordType);
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        #endregion

        #region Record, field and item templates

        private void BtnAddField_OnClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the record its template shows; any other context makes
            // the click do nothing.
            var rec = (sender as FrameworkElement)?.DataContext as TraditionalRecord;
            if (rec == null) return;
            if (rec.IsBinary)
            {
                UI.AlertUser("Add Field", "Binary records have a fixed set of fields.");
                return;
            }
            var text = TextPrompt.Ask(this, "Add Field", string.Format("Number of the field to add to the Type-{0} record:", rec.RecordType), string.Empty);
            if (text == null) return;
            // Refused when outside 1 to 999 or already present. For example, 5 is refused when
            // GetField(5) finds field 5.
            if (!int.TryParse(text.Trim(), out var number) || number < 1 || number > 999 || rec.GetField(number) != null)
            {
                UI.AlertUser("Invalid Field Number", string.Format("\"{0}\" is not a field number from 1 to 999 that the record lacks.", text));
                return;
            }
            rec.AddField(number);
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        private void BtnDeleteField_OnClick(object sender, RoutedEventArgs e)
        {
            var field = (sender as FrameworkElement)?.DataContext as TaggedField;
            if (field == null) return;
            // Field 1 is never removed, in text or binary records.
            if (field.FieldNumber == 1)
            {
                UI.AlertUser(title_CannotModifyFld1, mssg_cannotModifyFld1);
                return;
            }
            // The owning record is found by searching every record's Fields for this very field
            // instance. If none holds it, the click ends.
            var rec = _loadedCts.Transaction.Records.FirstOrDefault(r => r.Fields.Contains(field));
            if (rec == null) return;
            if (rec.IsBinary)
            {
                UI.AlertUser("Delete Field", "Binary records have a fixed set of fields.");
                return;
            }
            // Only an explicit Yes deletes the field.
            if (UI.QueryUser("Are you sure?", string.Format("Are you sure you want to delete field {0}?", field.Name)) != MessageBoxResult.Yes) return;
            rec.Fields.Remove(field);
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        private void BtnShowRecordImage_OnClick(object sender, RoutedEventArgs e)
        {
            var rec = (sender as FrameworkElement)?.DataContext as TraditionalRecord;
            if (rec == null) return;
            var image = rec.GetImage();
            // A missing image and an image with null Data are both treated as no image.
            if (image == null || image.Data == null)
            {
                UI.AlertUser("No Image", string.Format("The Type-{0} record holds no image.", rec.RecordType));
                return;
            }
            new ShowImage(image) { Owner = this }.Show();
        }

        /// <summary>
        /// The counterpart of BtnSaveIiData_Click: the item's bytes are read from a file; a binary
        /// item's length is checked first.
        /// </summary>
        private void BtnLoadIiData_Click(object sender, RoutedEventArgs e)
        {
            var ii = (sender as FrameworkElement)?.DataContext as InformationItem;
            if (ii == null) return;
            // Items of field 999 get the binary dialog defaults even when they are not
            // BinaryInformationItem. Only a BinaryInformationItem gets the length check below.
            var binary = ii is BinaryInformationItem || ii.ParentFieldNumber == 999;
            var ofd = FileIO.OpenFileDialog(false, binary ? DefaultBin : DefaultTxt, binary ? FileTypesBinAll : FileTypesTxtAll);
            if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            var data = FileIO.Read(ofd.FileName);
            if (data == null)
            {
                UI.WarnUser("File Not Accessible", string.Format("The file {0} could not be read.", ofd.FileName));
                return;
            }
            var bii = ii as BinaryInformationItem;
            if (bii != null)
            {
                // Here the length is given in bytes with false; the hex path in
                // BtnDisplayOrModifyData_Click passes nibbles with true.
                var status = CheckBinaryDataLength(bii, (uint)data.Length, false);
                if (status != eLengthStatus.Equal)
                {
                    // The byte count is doubled into nibbles for the message, matching the hex
                    // path: a 10-byte file is reported as 20.
                    InformUserOfInformationItemLengthIssues(bii, status, (uint)data.Length * 2);
                    return;
                }
            }
            ii.Data = data;
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        /// <summary>Shows the item's whole value (binary items in hex) for reading or editing.</summary>
        private void BtnDisplayOrModifyData_Click(object sender, RoutedEventArgs e)
        {
            var ii = (sender as FrameworkElement)?.DataContext as InformationItem;
            if (ii == null) return;
            var bii = ii as BinaryInformationItem;
            // Binary items are edited as hex text. Cancelling, or returning the value unchanged,
            // ends the click without marking the file modified.
            var text = TextPrompt.Ask(this, "Display/Modify", bii == null ? "Value:" : "Value (hexadecimal):", ii.Value, true);
            if (text == null || text == ii.Value) return;
            if (bii != null)
            {
                // Hex text is measured in nibbles, two per byte, for example "0A1B" is 4.
                var nibbles = Hex.HexStringLengthInNibbles(text);
                var status = CheckBinaryDataLength(bii, nibbles, true);
                if (status != eLengthStatus.Equal)
                {
                    InformUserOfInformationItemLengthIssues(bii, status, nibbles);
                    return;
                }
            }
            ii.Value = text;
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        #endregion

        #region Editor drop

        /// <summary>Anything but one file is stopped here, before the elements inside see it.</summary>
        private void PreviewEditorGroupBox_Drop(object sender, DragEventArgs e)
        {
            // This runs on the tunnelling pass. Marking a drop of zero files, several files or no
            // file list as handled keeps inner elements and EditorGroupBox_Drop from acting on it.
            var files = e.Data.GetData(DataFormats.FileDrop, false) as string[];
            if (files == null || files.Length != 1) e.Handled = true;
        }

        private void EditorGroupBox_Drop(object sender, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop, false) as string[];
            // A folder or a missing path is ignored without marking the drop handled.
            if (files == null || files.Length != 1 || !File.Exists(files[0])) return;
            e.Handled = true;
            // Any of three steps can stop the open: the dirty-file prompt, the XML check, or
            // LoadFileAsNew returning false. Unlike OpenFileInEditor, this path does not go
            // through the loader worker.
            if (!ContinueAfterDirtyFilePrompt() || !PreventXmlFileInEditor(files[0]) || !LoadFileAsNew(files[0])) return;
            EditorUiSetDataSources();
            // The data sources are bound before the test runs on the new file.
            EditorTestFile();
        }

        #endregion
    }
}
