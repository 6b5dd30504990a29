/*
 * Persists the window's user options in application settings, loads the configuration file in two
 * background steps, and manages a single transaction open in the editor. Each option setter writes
 * the whole settings store at once. Path options fall back to the Desktop or to a file beside the
 * executable, so a missing location is never stored. Loading a configuration goes reader worker,
 * then parser worker, then an error check that either reverts, keeps a configuration without
 * usable entries, or applies the parsed configurations. The editor shares `_loadedCts`,
 * `_pathInEditor` and a byte snapshot: the snapshot is used to detect length changes, and a
 * SHA-512 hash is used to detect unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Cts;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Hash.Algorithms;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Output.Status;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Reporting;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.TransactionData;
using UI = GOV.LANTERIX.MELMELIN.PELSALIO.Library.UI;
using MRT = GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT {
public partial class MainWindow {

  #region Configuration Options

  /// <summary>
  /// Every boolean option here follows the same pattern. The getter reads the stored setting, and
  /// the setter assigns it and saves the settings at once, so each toggle persists immediately.
  /// </summary>
  public static bool CollectEnhancedStatistics {
    get { return Properties.Settings.Default.CollectEnhancedStatistics; }
    set {
      Properties.Settings.Default.CollectEnhancedStatistics = value;
      Properties.Settings.Default.Save();
    }
  }

  /// <summary>
  /// Computed from the executing assembly on every read rather than cached.
  /// </summary>
  public static string ConfigurationDirectoryName { get { return AnMrtNames.ConfigurationOutputDirectoryName(Assembly.GetExecutingAssembly()); } }

  public static string ConformanceResultsDirectoryName { get { return BioCtsMrtNames.ConformanceResultsOutputDirectoryName(Assembly.GetExecutingAssembly()); } }

  public static bool DisplayErrorsOnly {
    get { return Properties.Settings.Default.ErrorsOnly; }
    set {
      Properties.Settings.Default.ErrorsOnly = value;
      Properties.Settings.Default.Save();
    }
  }

  public static bool RunLevel2Tests {
    get { return Properties.Settings.Default.RunLevel2Tests; }
    set {
      Properties.Settings.Default.RunLevel2Tests = value;
      Properties.Settings.Default.Save();
    }
  }

  public static bool DisplayFolderAfterTest {
    get { return Properties.Settings.Default.DisplayFolderAfterTest; }
    set {
      Properties.Settings.Default.DisplayFolderAfterTest = value;
      Properties.Settings.Default.Save();
    }
  }

  public static bool DisplayFolderMinimized {
    get { return Properties.Settings.Default.DisplayFolderMinimized; }
    set {
      Properties.Settings.Default.DisplayFolderMinimized = value;
      Properties.Settings.Default.Save();
    }
  }

  /// <summary>
  /// Both the getter and the setter replace a non-existent directory with the Desktop. For example,
  /// assigning a deleted folder, null or an empty string stores the Desktop path, because
  /// Directory.Exists returns false for each.
  /// </summary>
  public static string MrtOutputDirectoryPath {
    get {
      var path = Properties.Settings.Default.MrtOutputPath;
      return Directory.Exists(path) ? path : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
    }
    set {
      Properties.Settings.Default.MrtOutputPath = Directory.Exists(value) ? value : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      Properties.Settings.Default.Save();
    }
  }

  /// <summary>
  /// Same Desktop fallback as MrtOutputDirectoryPath, applied on both read and write.
  /// </summary>
  public static string OutputDirectoryPath {
    get {
      var path = Properties.Settings.Default.OutputPath;
      return Directory.Exists(path) ? path : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
    }
    set {
      Properties.Settings.Default.OutputPath = Directory.Exists(value) ? value : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      Properties.Settings.Default.Save();
    }
  }

  public static bool ReportMrtSummaries {
    get { return Properties.Settings.Default.ReportMrtSummaries; }
    set {
      Properties.Settings.Default.ReportMrtSummaries = value;
      Properties.Settings.Default.Save();
    }
  }

  public static bool TextOutputOption {
    get { return Properties.Settings.Default.TextOutput; }
    set {
      Properties.Settings.Default.TextOutput = value;
      Properties.Settings.Default.Save();
    }
  }

  /// <summary>
  /// Falls back to UserDefined_Override.txt beside the executable when the stored file is absent.
  /// That default path is returned whether or not that file exists.
  /// </summary>
  public static string UserDefinedOverrideFileLocation {
    get {
      var udfPath = Properties.Settings.Default.UserDefinedOverrideFilePath;
      return File.Exists(udfPath) ? udfPath : DefaultUdfOverrideLocation();
    }
    set {
      Properties.Settings.Default.UserDefinedOverrideFilePath = File.Exists(value) ? value : DefaultUdfOverrideLocation();
      Properties.Settings.Default.Save();
    }
  }

  public static bool XmlOutputOption {
    get { return Properties.Settings.Default.XmlOutput; }
    set {
      Properties.Settings.Default.XmlOutput = value;
      Properties.Settings.Default.Save();
    }
  }

  /// <summary>
  /// The error report is written to errorPath before the question is shown, so the message can
  /// point at it. Returns true only for a Yes answer, which callers treat as cancel-and-revert.
  /// </summary>
  public static bool QueryCancelLoadingMrtWithConfigErrors(string errorPath, ANSI_PELSALIO_MRT_ErrorReporter reporter) {
    var msg = string.Format("Cancel loading and revert to previous configuration? {0}{1}", Environment.NewLine, string.Format(MrtConfigErrorsMessage, errorPath));
    FileOutput.WriteAnMrtErrorReport(errorPath, reporter, true, false, false);
    return UI.QueryUser(string.Format("Cancel? - {0}", MrtConfigErrorsAlertTitle), msg) == MessageBoxResult.Yes;
  }

  public static void ReportMrtConfigErrors(string errorPath, ANSI_PELSALIO_MRT_ErrorReporter reporter) {
    var msg = string.Format(MrtConfigErrorsMessage, errorPath);
    // The report is written before the alert, so the file it names is there to read.
    FileOutput.WriteAnMrtErrorReport(errorPath, reporter, true, false, false);
    UI.AlertUser(MrtConfigErrorsAlertTitle, msg);
  }

  /// <summary>
  /// The default schema is &lt;exe folder&gt;\Schemas\&lt;format&gt;\exchange\melmelin.xsd.
  /// </summary>
  private static string DefaultSchemaLocation(string format) { return Path.Combine(GetSystemDirectory(), "Schemas", format, "exchange", "melmelin.xsd"); }

  /// <summary>
  /// Built from GetSystemDirectory, so it follows wherever the executable is run from.
  /// </summary>
  private static string DefaultUdfOverrideLocation() { return Path.Combine(GetSystemDirectory(), "UserDefined_Override.txt"); }

  /// <summary>Gets the parent directory of this executable.</summary>
  /// <returns></returns>
  private static string GetSystemDirectory() {
    // Uses the loaded assembly's file location, so the result is the folder holding the
    // executable, not the current working directory.
    var location = Assembly.GetExecutingAssembly().Location;
    return Path.GetDirectoryName(location);
  }

  /// <summary>
  /// Writes the default schema path for the format into the box without checking that the file
  /// exists.
  /// </summary>
  private static void ResetSchemaLocation(System.Windows.Controls.TextBox tbox, string format) { tbox.Text = DefaultSchemaLocation(format); }

  /// <summary>
  /// The box changes only when the dialog returns OK and the chosen file exists. Cancelling leaves
  /// the current text untouched.
  /// </summary>
  private static void SetSchemaLocation(System.Windows.Controls.TextBox tBox) {
    var ofd = FileIO.OpenFileDialog(false, "xsd", "XML Schema files (*.xsd)|*.xsd|All files (*.*)|*.*");
    var result = ofd.ShowDialog();
    if (result != System.Windows.Forms.DialogResult.OK) return;
    var path = ofd.FileName;
    if (File.Exists(path)) tBox.Text = path;
  }

  #endregion

  /// <summary>
  /// A name not in the list gives IndexOf -1, and the method returns with both the combo selection
  /// and `_selectedConfig` unchanged. Otherwise `_selectedConfig` is looked up by name and may
  /// become null if no selected configuration has that name.
  /// </summary>
  public void ChangeComboBoxConfigsSelection(string configName) {
    var i = ComboBoxEditorSelectedCts.Items.IndexOf(configName);
    if (i < 0 || i >= ComboBoxEditorSelectedCts.Items.Count) return;
    ComboBoxEditorSelectedCts.SelectedIndex = i;
    _selectedConfig = SelectedConfigurations.FirstOrDefault(c => c.GetName(true, null) == ComboBoxEditorSelectedCts.SelectedItem as string);
  }

  #region Cts Handling

  /// <summary>
  /// Returns false when the file cannot be read, when no configuration is selected, or on any
  /// exception. The finally block restores the cursor on every path.
  /// </summary>
  public bool LoadFileAsNew(string fileName) {
    try {

      Mouse.OverrideCursor = Cursors.Wait;
      // These bytes are only checked for null; the TraditionalCtsMrt below is built from the file
      // name.
      var data = FileIO.Read(fileName);
      if (data == null) {
        UI.WarnUser("File Not Accessible", "The file could not be found on disk. The file may have been moved, modified, or otherwise made un-accessible.");
        return false;
      }

      // With no configuration, the warning is followed by `_loadedCts` being set to null. This
      // drops any previously loaded transaction before returning false.
      if (_selectedConfig == null) UI.WarnUser("No Configuration Selected", "No configuration was selected. Please select a configuration from the drop down menu.");

      _loadedCts = _selectedConfig == null ? null : new TraditionalCtsMrt(_selectedConfig, fileName, true, TestingOptions);
      if (_loadedCts == null) return false;

      _pathInEditor = fileName;
      _loadedCts.FileUnderTestPath = _pathInEditor;
      // The batch and options tabs are re-enabled only after a successful load.
      UI.EnableElement(TabBatchTest);
      UI.EnableElement(TabOptions);
      return true;
    }
    catch (Exception ex) {
      UI.WarnUser("Unable to Load File", string.Format("The file could not be loaded into the Traditional Transaction Editor: {0}", ex.Message));
      return false;
    }
    finally {
      Mouse.OverrideCursor = null;
    }
  }

  #endregion

  /// <summary>
  /// Snapshot of the transaction bytes taken in EditorUiSetDataSources. It is the baseline that
  /// CheckDataChangedInEditor and CheckDataLengthChange compare against.
  /// </summary>
  private List<byte> _previousBytes = new List<byte>();

  /// <summary>
  /// Re-serializes the current transaction and compares it byte for byte with the snapshot.
  /// `_loadedCts` must be non-null.
  /// </summary>
  private bool CheckDataChangedInEditor() {
    var previousBytes = _previousBytes.ToArray();

    var currentBytes = _loadedCts.Transaction.Write();

    return !ByteUtilities.ArraysAreEqual(previousBytes, currentBytes);
  }

  /// <summary>
  /// Compares lengths only. For example, a 1200-byte snapshot against a 1203-byte serialization
  /// returns true, while an edit that keeps the length returns false.
  /// </summary>
  private bool CheckDataLengthChange() {
    var oldDataLength = _previousBytes.Count;
    var newDataLength = _loadedCts.Transaction.Write().Length;
    return oldDataLength != newDataLength;
  }

  /// <summary>
  /// Prompts only when the hash shows unsaved edits. Answering No continues without saving.
  /// </summary>
  private void CheckForEditorDirtyFile() {
    if (!FileIsDirty()) return;

    var result = UI.QueryUser("Unsaved Changes in Editor File", "Do you want to save changes to the open file in the Editor before proceeding?");
    if (result == MessageBoxResult.Yes) SaveFileWithConfirm();
  }

  /// <summary>
  /// Returns true only when the length changed and the user chose Yes, in which case the editor is
  /// retested and refreshed first. An unchanged length or a No answer returns false.
  /// </summary>
  private bool CheckIfRecordLengthsNeedUpdating() {
    if (CheckDataLengthChange()) {
      var result = UI.QueryUser("Modified Data Length", "Would you like to automatically adjust the Record Header lengths before continuing? The data length of the transaction has changed due to unsaved modifications in the Editor. If the Record Length fields were not adjusted to reflect these modifications, the data may not parse correctly.");
      if (result == MessageBoxResult.Yes) {
        RetestAndRefreshEditor();
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// A clean file returns true without asking, unless this is a reload, which still asks for
  /// confirmation. A dirty file always asks, worded for reload or new load.
  /// </summary>
  private bool ContinueAfterDirtyFilePrompt(bool reload = false) {
    if (!FileIsDirty()) {
      if (!reload) return true;
      return UI.QueryUser("No Changes Found", "The file has not been modified in the editor. Continue with reloading the file from disk?") == MessageBoxResult.Yes;
    }

    var result = UI.QueryUser("Unsaved Changes in Editor File", string.Format("All unsaved changes will be lost. Continue with {0} file from disk?", reload ? "reloading the" : "loading a new"));
    return result == MessageBoxResult.Yes;
  }

  /// <summary>
  /// Taken away while a test runs; ElementsEnableEditorAll gives both tabs back.
  /// </summary>
  private void DisableTabsForEditor() {
    UI.DisableElement(TabBatchTest);
    UI.DisableElement(TabOptions);
  }

  /// <summary>
  /// Uses the no-file disable set, which leaves the Open button and configuration combo alone so
  /// another file can still be chosen.
  /// </summary>
  private void EditorClear() {
    ResetStatusLabel();
    ElementsDisableEditorNoFile();
    _pathInEditor = null;
    _loadedCts = null;
    ExpTransaction.IsExpanded = false;
    ExpTransaction.DataContext = null;
    ExpTransaction.Visibility = Visibility.Hidden;
    ClearItemsControl(IcTransResults);
    ClearItemsControl(IcRecords);
    TxtPath.Text = TxtFileHash.Text = TxtMemoryHash.Text = string.Empty;
    UpdateEditorFileSize();
  }

  /// <summary>
  /// The dirty-file prompt comes before the dialog, so unsaved edits are not discarded silently.
  /// Declining the prompt or cancelling the dialog leaves the editor as it was.
  /// </summary>
  private void EditorOpenDialog() {
    // cover editor changes in new file, if any
    if (!ContinueAfterDirtyFilePrompt(false)) return;
    var ofd = FileIO.OpenFileDialog(false, _batchInstance.DefaultExt, _batchInstance.FileTypes);
    var result = ofd.ShowDialog();
    if (result != System.Windows.Forms.DialogResult.OK) return;
    OpenFileInEditor(ofd.FileName, true);
  }

  /// <summary>
  /// Restores controls and the cursor once a test has finished; does nothing when no transaction is
  /// loaded.
  /// </summary>
  private void EditorPostTest() {
    if (_loadedCts == null) return;
    SetTransactionHeaderImage();
    UpdateEditorConfigurationStatusLabel(null);
    ElementsEnableEditorAll();
    Mouse.OverrideCursor = null;
  }

  /// <summary>
  /// The bound collections are refreshed in place, since their ItemsSource was set in
  /// EditorUiSetDataSources.
  /// </summary>
  private void EditorRefresh() {
    if (_loadedCts == null) return;
    IcTransResults.Items.Refresh();
    IcRecords.Items.Refresh();
    RefreshEditorFileInfoBoxes();
  }

  /// <summary>
  /// Suggests the current file's name and writes the re-serialized transaction. Returns false on
  /// cancel or a failed write, leaving the stored path unchanged. Only after a successful write do
  /// the path, file size and view update.
  /// </summary>
  private bool EditorSaveDialog() {
    if (_loadedCts == null) return false;
    var sfd = FileIO.SaveFileDialog(_batchInstance.DefaultExt, _batchInstance.FileTypes);
    sfd.FileName = FileIO.GetFileNameFromPath(_loadedCts.FileUnderTestPath);
    var result = sfd.ShowDialog();
    if (result != System.Windows.Forms.DialogResult.OK) return false;
    var path = sfd.FileName;
    if (!FileIO.Write(path, _loadedCts.Transaction.Write())) return false;
    _loadedCts.FileUnderTestPath = path;
    _pathInEditor = path;
    TxtPath.Text = _loadedCts.FileUnderTestPath;
    UpdateEditorFileSize();
    EditorRefresh();
    return true;
  }

  /// <summary>
  /// The IsBusy guard avoids a second RunWorkerAsync on a running worker, which BackgroundWorker
  /// rejects with an InvalidOperationException. Tabs are disabled before the worker starts.
  /// </summary>
  private void EditorTestFile() {
    if (_loadedCts == null) return;
    if (_bgwEditorFileTester.IsBusy) return;
    UpdateEditorConfigurationStatusLabel(string.Format("TESTING File: {0}...", FileIO.GetFileNameFromPath(_loadedCts.FileUnderTestPath)));
    DisableTabsForEditor();
    _bgwEditorFileTester.RunWorkerAsync();
  }

  /// <summary>
  /// Binds the editor views to the loaded transaction and resets the byte snapshot from its data.
  /// Later length checks measure from this moment.
  /// </summary>
  private void EditorUiSetDataSources() {
    if (_loadedCts == null) return;
    ExpTransaction.DataContext = _loadedCts;
    IcTransResults.ItemsSource = _loadedCts.Results;
    IcRecords.ItemsSource = _loadedCts.Transaction.Records;
    TxtPath.Text = _loadedCts.FileUnderTestPath;
    _previousBytes.Clear();
    _previousBytes.AddRange(_loadedCts.Transaction.Data);
    UpdateEditorFileSize();
  }

  /// <summary>
  /// Unlike ElementsDisableEditorNoFile, this also disables the Open button and the configuration
  /// combo box.
  /// </summary>
  private void ElementsDisableEditorAll() {
    UI.DisableElement(BtnEditorTest);
    UI.DisableElement(BtnEditorSave);
    UI.DisableElement(BtnEditorAutoFix);
    UI.DisableElement(BtnEditorReloadFromDisk);
    UI.DisableElement(BtnEditorSortRecords);
    UI.DisableElement(BtnEditorOrganizeRecords);
    UI.DisableElement(BtnEditorAddRecord);
    UI.DisableElement(BtnEditorOpen);
    UI.DisableElement(ComboBoxEditorSelectedCts);
  }

  private void ElementsDisableEditorNoFile() {
    UI.DisableElement(BtnEditorTest);
    UI.DisableElement(BtnEditorSave);
    UI.DisableElement(BtnEditorAutoFix);
    UI.DisableElement(BtnEditorReloadFromDisk);
    UI.DisableElement(BtnEditorSortRecords);
    UI.DisableElement(BtnEditorOrganizeRecords);
    UI.DisableElement(BtnEditorAddRecord);
  }

  /// <summary>
  /// Re-enables every editor button plus both tabs and the combo box, undoing both disable sets.
  /// </summary>
  private void ElementsEnableEditorAll() {
    UI.EnableElement(BtnEditorOpen);
    UI.EnableElement(BtnEditorTest);
    UI.EnableElement(BtnEditorSave);
    UI.EnableElement(BtnEditorAutoFix);
    UI.EnableElement(BtnEditorReloadFromDisk);
    UI.EnableElement(BtnEditorSortRecords);
    UI.EnableElement(BtnEditorOrganizeRecords);
    UI.EnableElement(BtnEditorAddRecord);
    UI.EnableElement(TabOptions);
    UI.EnableElement(TabBatchTest);
    UI.EnableElement(ComboBoxEditorSelectedCts);
  }

  /// <summary>
  /// Reports false when nothing is loaded, the transaction or its data is null, or there is no file
  /// path. Otherwise it compares a fresh SHA-512 of the serialized transaction with the hash stored
  /// on the loaded CTS.
  /// </summary>
  private bool FileIsDirty() {
    if (_loadedCts == null || _loadedCts.Transaction == null || _loadedCts.Transaction.Data == null || string.IsNullOrEmpty(_loadedCts.FileUnderTestPath)) return false;
    var currentHash = GetCurrentFileHash();

    // check if file has changed in memory since last save
    if (currentHash.Equals(_loadedCts.FileUnderTest_SHA2_512_Hash)) return false;
    return true;
  }

  /// <summary>
  /// Serializes and hashes the whole transaction on each call, so cost grows with transaction size.
  /// </summary>
  private string GetCurrentFileHash() {
    var sha = new Sha2_512();
    var data = _loadedCts.Transaction.Write();
    sha.ComputeByteArray(data);
    return sha.HashSummary;
  }

  /// <summary>
  /// Shows a Move effect only for exactly one dropped file. Zero files, several files or non-file
  /// data show None.
  /// </summary>
  private void GroupBox_PreviewDragEnter(object sender, DragEventArgs e) {
    var files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
    if (files == null || files.Count() != 1) e.Effects = DragDropEffects.None;
    else e.Effects = DragDropEffects.Move;
  }

  /// <summary>Updates the configuration status label.</summary>
  /// <param name="statusMessage">The status message.</param>
  /// <param name="valid">If set to true, set valid status (green color). If set to false, set invalid status (red color). if set to null, do not update color.</param>
  private void UpdateConfigurationStatusLabel(string statusMessage, bool? valid) {
    // A null message is ignored entirely, colour included. Messages over 100 characters keep their
    // first 97 characters inside a prefix. For example, a 150-character path becomes "Reading
    // Configuration File: " plus 97 characters and "...".
    if (statusMessage == null) return;
    var message = statusMessage.Length > 100 ? string.Format("Reading Configuration File: {0}...", statusMessage.Substring(0, 97)) : statusMessage;
    // Dispatcher.Invoke runs the update on the UI thread. This matters because the reader's status
    // event is subscribed in a worker's DoWork.
    Dispatcher.Invoke(delegate {
      LblConfigurationStatusMessages.Text = message;
    });
    // A null valid leaves the current colour; true or false picks the green or red brush.
    Dispatcher.Invoke(delegate {
      if (valid == null) return;
      LblConfigurationStatusMessages.Foreground = BitmapEffectLibrary.GetConfigStatusForeground((bool)valid);
    });
  }

  #region Wireups

  #region Button Event Handlers

  /// <summary>
  /// Offers to save editor changes first, then locks controls during the dialog. Cancelling unlocks
  /// them and records that no path was chosen.
  /// </summary>
  private void BtnBrowseForConfigurationPath_OnClick(object sender, RoutedEventArgs e) {
    CheckForEditorDirtyFile();
    ElementsDisableWhileLoadingConfigFile();
    var ofd = FileIO.OpenFileDialog(false, "xml", "XML Configuration files (*.xml)|*.xml|All files (*.*)|*.*");
    var result = ofd.ShowDialog();
    configPathSelected = result == System.Windows.Forms.DialogResult.OK;
    if (!configPathSelected) {
      ElementsEnableAfterConfigFileLoadCancel();
      return;
    }

    configFilePath = ofd.FileName;
    CheckConfigStatus();
  }

  /// <summary>
  /// The text box changes only for an OK result on a folder that still exists.
  /// </summary>
  private void BtnOptionsOutputDirectoryBrowse_Click(object sender, RoutedEventArgs e) {
    var fbd = FileIO.OpenFolderDialog();
    var result = fbd.ShowDialog();
    if (result != System.Windows.Forms.DialogResult.OK) return;
    if (!Directory.Exists(fbd.SelectedPath)) return;
    TxtOutputDirectory.Text = fbd.SelectedPath;
  }

  /// <summary>
  /// Expects the checkboxes inside the first child StackPanel of the grid. Non-checkbox children
  /// are skipped, and an indeterminate (null) box is left as is.
  /// </summary>
  private void ConfigsDeselectAll_OnClick(object sender, RoutedEventArgs e) {
    if (GridConfigsSelected == null || GridConfigsSelected.Children.Count == 0) return;
    var spContent = GridConfigsSelected.Children[0] as System.Windows.Controls.StackPanel;
    if (spContent == null || spContent.Children.Count == 0) return;
    foreach (var controlItem in spContent.Children.OfType<System.Windows.Controls.CheckBox>()) {
      if (controlItem.IsChecked == true) controlItem.IsChecked = false;
    }
  }

  private void ConfigsSelectAll_OnClick(object sender, RoutedEventArgs e) {
    if (GridConfigsSelected == null || GridConfigsSelected.Children.Count == 0) return;
    var spContent = GridConfigsSelected.Children[0] as System.Windows.Controls.StackPanel;
    if (spContent == null || spContent.Children.Count == 0) return;
    // The `== false` test also skips indeterminate boxes, so only unchecked ones are ticked.
    foreach (var controlItem in spContent.Children.OfType<System.Windows.Controls.CheckBox>()) {
      if (controlItem.IsChecked == false) controlItem.IsChecked = true;
    }
  }


  #endregion

  #region Options Config File Parser Events

  /// <summary>
  /// Parses using the MrtReader that the reader worker created; this runs only after that worker
  /// has completed.
  /// </summary>
  private void OptionsConfigFileParserDoWork(object sender, DoWorkEventArgs e) { MrtReader.ParseTables(true); }

  /// <summary>
  /// Has three outcomes. Errors followed by a Yes answer restore the previous path text and tab
  /// state. Errors followed by a No answer keep the new path but apply no configurations and
  /// disable the edit and batch tabs. No errors applies the parsed configurations, enables both
  /// tabs and optionally reports a summary.
  /// </summary>
  private void OptionsConfigFileParserRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
    // check for apparent config errors
    string errorPath;
    var configErrors = CheckForMrtErrors(out errorPath);

    // if errors detected, return to previous tab state
    if (configErrors) {
      UpdateConfigurationStatusLabel("Errors detected - querying user for options to continue...", valid: false);

      // give the user a chance to cancel loading the errant configurations.
      if (QueryCancelLoadingMrtWithConfigErrors(errorPath, MrtReader.ErrorReporter)) {
        TxtConfigurationPath.Text = previousConfigPath;

        TabEdit.IsEnabled = TabBatchTest.IsEnabled = previousTabStatus;
        CleanUpAfterConfigLoad(previousTabStatus);
      }
      else {
        ConfigurationPath = configFilePath;
        SetConfigsAndUpdateGui(null);
        TabEdit.IsEnabled = TabBatchTest.IsEnabled = false;
        CleanUpAfterConfigLoad(false);
      }
    }
    else {
      UpdateConfigurationStatusLabel("Configuration successfully loaded...");
      ConfigurationPath = configFilePath;
      SetConfigsAndUpdateGui(MrtReader.MrtConfigs);
      TabEdit.IsEnabled = TabBatchTest.IsEnabled = true;
      if (ReportMrtSummaries) {
        UpdateConfigurationStatusLabel("Reporting Configuration Summary...");
        ReportMrtSummary();
      }

      CleanUpAfterConfigLoad(true);
    }
  }

  #endregion

  #region Options Config File Reader Events

  /// <summary>
  /// A new reader is built for each load, and its status events feed the label. The label method
  /// marshals to the UI thread itself.
  /// </summary>
  private void OptionsConfigFileReaderDoWork(object sender, DoWorkEventArgs e) {
    MrtReader = new ANSI_PELSALIO_MRT_Reader(configFilePath, true);
    MrtReader.StatusUpdatedEvent += UpdateConfigurationStatusLabel;
  }

  /// <summary>
  /// Chains the second stage; the parser depends on MrtReader being assigned by the step above.
  /// </summary>
  private void OptionsConfigFileReaderRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
    UpdateConfigurationStatusLabel("Linking and Building Configurations...");
    _optionsConfigFileParser.RunWorkerAsync();
  }

  #endregion

  #region Options Handling

  /// <summary>
  /// Any wired control event applies all options at once rather than waiting for a confirm step.
  /// </summary>
  private void DirtyOptions(object sender, RoutedEventArgs e) { ApplyOptions(); }

  /// <summary>
  /// Passes null for valid, so the label colour stays as it was.
  /// </summary>
  private void UpdateConfigurationStatusLabel(string statusMessage) { UpdateConfigurationStatusLabel(statusMessage, null); }

  #endregion

  #endregion

  #region Batch - EventHandlers

  /// <summary>
  /// The select and deselect buttons show only for more than one valid configuration. For example,
  /// with 3 valid and 3 selected, Select All is disabled and Deselect All is enabled.
  /// </summary>
  private void cb_CheckedChanged(object sender, RoutedEventArgs e) {
    Mouse.OverrideCursor = Cursors.Wait;
    SetupDataGrid();
    ConfigsSelectAll.Visibility = ConfigsDeselectAll.Visibility = ValidConfigsInFile.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
    ConfigsSelectAll.IsEnabled = ValidConfigsInFile.Count != SelectedConfigurations.Count;
    ConfigsDeselectAll.IsEnabled = SelectedConfigurations.Count != 0;
    Mouse.OverrideCursor = null;
  }

  #endregion

  #region Editor - FUNCTIONS

  /// <summary>
  /// Attaches each editor worker's DoWork and completion handlers; a worker started before this
  /// runs has no work attached. Only the tester worker supports cancellation.
  /// </summary>
  private void InitializeEditor() {
    // Setup custom workers
    _bgwEditorFileTester.WorkerSupportsCancellation = true;
    _bgwEditorFileTester.DoWork += BgwEditorFileTesterDoWork;
    _bgwEditorFileTester.RunWorkerCompleted += BgwEditorFileTesterRunWorkerCompleted;
    _bgwEditorFileParser.DoWork += BgwEditorFileParserDoWork;
    _bgwEditorFileParser.RunWorkerCompleted += BgwEditorFileParserRunWorkerCompleted;
    _bgwEditorFileLoader.DoWork += BgwEditorFileLoaderDoWork;
    _bgwEditorFileLoader.RunWorkerCompleted += BgwEditorFileLoaderRunWorkerCompleted;
    _bgwEditorHash.DoWork += BgwEditorHashDoWork;
    _bgwEditorHash.RunWorkerCompleted += BgwEditorHashRunWorkerCompleted;
    _bgwEditorAutoFix.DoWork += BgwEditorAutoFixDoWork;
    _bgwEditorAutoFix.RunWorkerCompleted += BgwEditorAutoFixRunWorkerCompleted;

    // setup status labels
    SetupStatusLabel();
  }

  #endregion
}
}
