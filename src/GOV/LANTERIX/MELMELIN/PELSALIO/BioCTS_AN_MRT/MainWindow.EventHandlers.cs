/*
 * Event handlers for the main window of an editor and tester for transaction files made of
 * numbered records, fields and information items. Most handlers read the record, field or item
 * from the sender's DataContext and return quietly when it is missing or of another type. Edits
 * that change a transaction set ModifiedInEditor and then call RetestAndRefreshEditor, so tests
 * and views are rebuilt after each change. The hex text boxes for binary items share
 * _editorInformationItemBytesPreModification: GotFocus stores the bytes, TextChanged replaces them
 * whenever the length is in range, and LostFocus restores them when the final text is too short or
 * too long.
 */
namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using Input;
    using Library;
    using Library_AN;
    using Library_AN.Cts;
    using Library_AN.Fields;
    using Library_AN.Records;
    using MachineReadableFormats.ANSI_PELSALIO_MRT;

    public partial class MainWindow
    {
        /// <summary>
        /// Handler for Editor Information Item Binary Input Validation
        /// </summary>
        /// <param name="ii">Information Item</param>
        /// <param name="dataLength">length of data in hexadecimal characters</param>
        public static eLengthStatus CheckBinaryDataLength(BinaryInformationItem ii, uint dataLength, bool useNibble)
        {
            // The maximum can be null, since the alert helper below tests it against null. With no
            // maximum, maxDetermined is null, the lifted comparison below is false, and the result
            // can never be Over.
            var minByte = ii.NumberOfExpectedBytesMin;
            var maxByte = ii.NumberOfExpectedBytesMax;
            var minNibble = minByte * 2;
            var maxNibble = maxByte * 2;

            // In nibble mode both limits double. For example, min 4 and max 8 bytes give a range
            // of 8 to 16 nibbles: 17 nibbles is Over, 7 is Under, and 12 is Equal.
            var minDetermined = useNibble ? minNibble : minByte;
            var maxDetermined = useNibble ? maxNibble : maxByte;

            if (dataLength > maxDetermined)
                return eLengthStatus.Over;

            if (dataLength < minDetermined)
                return eLengthStatus.Under;

            // Equal means "within the range", not an exact match.
            return eLengthStatus.Equal;
        }

        /// <summary>
        /// Helper to alert User of invalid binary data lengths in an Information Item in the Editor
        /// </summary>
        /// <param name="ii">Information Item</param>
        /// <param name="status">Length Status</param>
        /// <param name="nibblesPresent">The number of nibbles present in the userInput</param>
        public static void InformUserOfInformationItemLengthIssues(BinaryInformationItem ii, eLengthStatus status, uint nibblesPresent)
        {
            const string byteFormatter = "{0} bytes";
            uint minByte = ii.NumberOfExpectedBytesMin;
            // With min 2 and max 4 this gives "between 2 and 4 bytes". With min and max both 4 it
            // gives "4 bytes". With no maximum it gives "greater than or equal to 2 bytes".
            string expectedLength = string.Format(byteFormatter, (ii.NumberOfExpectedBytesMax != null
                ? (minByte != ii.NumberOfExpectedBytesMax
                    ? $"between {ii.NumberOfExpectedBytesMin} and {ii.NumberOfExpectedBytesMax}"
                    : ii.NumberOfExpectedBytesMax.Value.ToString(CultureInfo.InvariantCulture))
                : $"greater than or equal to {ii.NumberOfExpectedBytesMin}"));
            // Integer division drops a trailing half byte, so 7 nibbles are reported as 3 bytes.
            uint bytesPresent = nibblesPresent / 2;
            string alert = $"The expected length for binary field {ii.TestTitle} is {expectedLength}. The data present contains {bytesPresent} {((bytesPresent == 1) ? "byte"  : "bytes")}.";
            
            // An Equal status produces no alert.
            if(status == eLengthStatus.Over)
                UI.AlertUser("Data too long", alert);
            if (status == eLengthStatus.Under)
                UI.AlertUser("Data too short", alert);
        }

        private static string GetVersion()
        {
            // Reads the version from the entry assembly, meaning the running executable, not the
            // library that holds this class.
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        private void BtnModifySubFields_OnClick(object sender, RoutedEventArgs e)
        {
            var currentField = (sender as FrameworkElement)?.DataContext as TaggedField;
            if (currentField == null)
                return;

            //Special Cases for RecordType 1
            if (currentField.RecordType == 1 && currentField.FieldNumber == 3)
            {
                // The subfield structure of 1.003 is locked, because the code treats that field as
                // required for parsing.
                UI.AlertUser("Cannot modify Field 1.003", "Field 1.003 is required for parsing. The subfield structure cannot be modified.");
                return;
            }

            // This applies to field number 1 in any record type. The guard is true when some
            // record other than type 1 holds a field whose own RecordType is not 1.
            if (currentField.FieldNumber == 1)
            {
                //if there's another file then fail
                bool isAnotherFile = _loadedCts.Transaction.Records.Where(o => o.RecordType != 1).Any(rec => rec.Fields.Any(fld => fld.RecordType != 1));
                if (isAnotherFile)
                {
                    UI.AlertUser(title_CannotModifyFld1, mssg_cannotModifyFld1);
                    return;
                }
            }

            var modifySubFields = new ModifySubfields(currentField) { Owner = this };
            modifySubFields.ShowDialog();
            // These steps run after the dialog closes whether or not the user changed anything, so
            // the override list is always regenerated and the transaction is marked modified.
            _loadedCts.Transaction.GenerateUserDefinedFieldDataOverrideList();
            _loadedCts.Transaction.ModifiedInEditor = true;

            RetestAndRefreshEditor();
        }

        private void BtnOptionsMrtOutputBrowse_Click(object sender, RoutedEventArgs e)
        {

            // The chosen path is copied to the output box only when the user confirms and the
            // directory exists. Otherwise the box keeps its old text.
            System.Windows.Forms.FolderBrowserDialog fld = FileIO.OpenFolderDialog();

            System.Windows.Forms.DialogResult result = fld.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                if (Directory.Exists(fld.SelectedPath))
                {
                    TxtMrtOutputDirectory.Text = fld.SelectedPath;
                }
            }

        }

        private void BtnOrganizeFields_OnClick(object sender, RoutedEventArgs e)
        {
            var rec = (sender as FrameworkElement)?.DataContext as TraditionalRecord;
 
            if (rec == null)
                return;

            var organizeWindow = new OrganizeCollection(rec) { Owner = this };

            organizeWindow.ShowDialog();

            // The editor is retested only when the organize dialog reports a change.
            if (organizeWindow.Modified)
            {
                RetestAndRefreshEditor();
            }
        }

        private void BtnRemoveRecord_OnClick(object sender, RoutedEventArgs e)
        {
            //get the ANSI-NIST Record for this gesture
            var rec = (sender as FrameworkElement)?.DataContext as TraditionalRecord;
            if (rec == null)
                return;

            //Special considerations for RecordType 1
            if (rec.RecordType == 1)
            {
                // Only a type-1 record at index 0 is protected. A type-1 record in any other
                // position can still be removed after confirmation.
                bool isFirstRecord = _loadedCts.Transaction.Records.IndexOf(rec) == 0;
                if (isFirstRecord)
                {
                    UI.AlertUser("Cannot delete Record Type-1", "The first record is required for parsing and cannot be deleted.");
                    return;
                }
            }

            // Any answer other than Yes leaves the transaction unchanged.
            var result = UI.QueryUser("Are you sure?", "Are you sure you want to remove this Record?");
            if (result != MessageBoxResult.Yes) return;

            _loadedCts.Transaction.Records.Remove(rec);
            RetestAndRefreshEditor();

        }

        private void BtnSaveIiData_Click(object sender, RoutedEventArgs e)
        {
            //this is the data for this gesture
            var ii = (sender as FrameworkElement)?.DataContext as InformationItem;
            if (ii == null)
                return;

            // The type check matches BinaryInformationItem itself or a direct subclass only.
            // Deeper subclasses get the binary filter only when ParentFieldNumber is 999.
            var ty = ii.GetType();
            var binTy = typeof(BinaryInformationItem);
            string filter, filtertext;

            //if this II is conceptually binary, this should be a bin file.
            //Bin file is data as bytes. This is a hacked special case which catches things like biometric data 
            //in a BinaryInformationItem, the InformationItems in ISO FMR/CBEFF records, 
            //and anything that is a base of BinaryInformationItem 
            //U = 12.033 should trigger it as well - it's actually a subclass of Field, but this takes care of the special case
            //Basically, this will catch the case where ParentFieldNumber = 999
            if (ty == binTy || ty.BaseType == binTy || ii.ParentFieldNumber == 999)
            {
                filter = DefaultBin;
                filtertext = FileTypesBinAll;
            }
            else
            {
                filter = DefaultTxt;
                filtertext = FileTypesTxtAll;
            }

            // The filter only affects the suggested file type. In both cases the raw Data bytes
            // are written, not a hex rendering.
            var save = FileIO.SaveFileDialog(filter, filtertext);
            var result = save.ShowDialog();

            // The handler stops on cancel or when no file name was chosen.
            if (save.FileName == string.Empty || result != System.Windows.Forms.DialogResult.OK)
                return;

            // FileMode.Create overwrites any existing file of that name.
            using (var t = new FileStream(save.FileName, FileMode.Create))
            {
                t.Write(ii.Data, 0, ii.Data.Length);
                t.Close();
            }


            // The success message appears only when the file exists and is not empty, so an item
            // with zero-length Data saves silently.
            var infoAboutFile = new FileInfo(save.FileName);

            //Notify the user that we are doing something
            if (File.Exists(save.FileName) && infoAboutFile.Length != 0)
                UI.AlertUser("File Created Successfully", $"The File '{infoAboutFile.FullName}' was created successfully.{Environment.NewLine}File Size: {infoAboutFile.Length} bytes.");
        }

        private void BtnSortFields_OnClick(object sender, RoutedEventArgs e)
        {
            var rec = (sender as FrameworkElement)?.DataContext as TraditionalRecord;

            if (rec == null)
                return;
            
            
            //Binary record types have an implicit order; can't sort them
            var info = _loadedCts.Transaction.RecInfo;
            // Record types listed as binary in RecInfo are refused, because their fields have an
            // implied order.
            if (info.BinaryTypes.Contains(rec.RecordType))
            {
                UI.AlertUser("Sort Binary Fields", "Cannot Sort Binary Fields");
                return;
            }

            // OrderBy is a stable sort, so fields that share a number keep their relative order.
            rec.Fields = rec.Fields.OrderBy(o => o.FieldNumber).ToList();

            rec.AutoFix();

            // The sorted fields are serialized back into the record's Data, then the field list is
            // cleared and rebuilt by Parse. Write must run before Clear, or the serialized bytes
            // would be lost.
            rec.Data = rec.Write().ToArray();
            rec.Fields.Clear();
            rec.Parse();

            UI.AlertUser("Sort Fields", "Fields sorted by Field Number.");
            _loadedCts.Transaction.ModifiedInEditor = true;
            RetestAndRefreshEditor();
        }

        /// <summary>
        /// Allows editing in the Editor tab.
        /// </summary>
        private void ComboBoxEditorSelectedCts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            // An event raised before the combo box is loaded clears the editor instead of
            // selecting a configuration.
            if (cb == null || !cb.IsLoaded)
            {
                EditorClear();
                return;
            }

            // Any pending editor changes are handled before the selection is replaced.
            CheckForEditorDirtyFile();
            var selected = cb.SelectedItem as string;
            // The match is made by SerialNumber. If no valid configuration in the file matches,
            // the result is null.
            _selectedConfig = ValidConfigsInFile.FirstOrDefault(o => o.SerialNumber == selected);
            if (_selectedConfig == null)
            {
                UI.AlertUser("Missing Configuration", $"The selected configuration ({selected}) is not a valid configuration in the loaded configuration file at location: {ConfigurationPath}");
                EditorClear();
                return;
            }

            SetEditorSelectedConfigLabel();

            // With no file loaded, only the configuration label is updated.
            if (_loadedCts == null || string.IsNullOrEmpty(_loadedCts.FileUnderTestPath))
            {
                return;
            }

            // Editor controls are disabled and the wait cursor is set before parsing starts on the
            // BackgroundWorker, which keeps the UI thread free during the parse.
            ElementsDisableEditorAll();
            Mouse.OverrideCursor = Cursors.Wait;
            _bgwEditorFileParser.RunWorkerAsync();
        }

        private void Dlg_TextFound(object sender, EventArgs e)
        {
            // The Search sender supplies the match position. The text is selected, focused and
            // scrolled to the line that holds Index.
            var s = (Search)sender;
            CurrentTextToSearch.Select(s.Index, s.Length);
            CurrentTextToSearch.Focus();
            CurrentTextToSearch.ScrollToLine(CurrentTextToSearch.GetLineIndexFromCharacterIndex(s.Index));
        }

        private void HandleCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cut, copy and paste are blocked only for binary information items. Other items keep
            // the default behaviour.
            var ii = (sender as FrameworkElement)?.DataContext as BinaryInformationItem;
            if (ii == null)
                return;

            if (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Paste)
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        private void HandleEscape(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
                return;

            // Escape closes the search dialog when one is open.
            if (_search != null) _search.Close();
        }

        private void HandleFile_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A file link opens through its local path instead of its URI.
            FileIO.DisplayFile(e.Uri.LocalPath);
        }

        private void HandleSearchNext(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.F3)
                return;

            if (_search != null) _search.SearchForText();
        }

        private void Handle_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A process is started for the link's absolute URI, and the event is marked handled.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void MnuAbout_Click(object sender, RoutedEventArgs e)
        {
            var abt = new About { Owner = this };
            abt.ShowDialog();
        }

        private void MnuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                // The Options tab triggers CheckAllowedOptions.
                if (TabControl.SelectedIndex == (int)BioCtsTab.Options)
                {
                    // Leaving or entering other tabs skips the options check.
                    CheckAllowedOptions();
                }

                if (_search == null)
                    return;

                // The search is pointed at the current tab's text box and reset, so it starts over
                // on the new text.
                _search.BoxToSearch = CurrentTextToSearch;
                _search.Reset();
        }

        private void txtInfoItem_GotFocus(object sender, RoutedEventArgs e)
        {
            //this is the data for this gesture
            var ii = (sender as FrameworkElement)?.DataContext as BinaryInformationItem;
            if (ii == null)
                return;

            // Null data leaves the previous backup in place.
            if (ii.Data != null) _editorInformationItemBytesPreModification = ii.Data;

        }

        private void txtInfoItem_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                //this is the data for this gesture
                var ii = (sender as FrameworkElement)?.DataContext as BinaryInformationItem;
                if (ii == null)
                    return;

                //this is the UI element that the user is typing in
                var txt = (TextBox)sender;
                var str = txt.Text;
                // Length is measured in nibbles, matching the true flag passed below.
                uint length = Library.Hex.HexStringLengthInNibbles(str);

                // Both Under and Over roll back to the bytes stored on GotFocus or on the last
                // in-range TextChanged.
                var status = CheckBinaryDataLength(ii, length, true);

                //Reset the data
                if (status != eLengthStatus.Equal)
                {
                    InformUserOfInformationItemLengthIssues(ii, status, length);
                    txt.Text = Library.Hex.ByteArrayToHexString(_editorInformationItemBytesPreModification);
                    ii.Data = _editorInformationItemBytesPreModification;
                    e.Handled = true;
                    // Focus returns to the box with the caret at the end, so the user can correct
                    // the value.
                    txt.Focus();
                    txt.CaretIndex = txt.Text.Length;
                }

            }
            catch (Exception)
            {
                // Any exception ends the handler quietly. The finally block still refreshes the
                // file info boxes.
                return;
            }
            finally
            {
                RefreshEditorFileInfoBoxes();    
            }
            
        
        }

        private void txtInfoItem_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //this is the data for this gesture
            var ii = (sender as FrameworkElement)?.DataContext as BinaryInformationItem;
            if (ii == null)
                return;

            //this is the UI element that the user is typing in
            var txt = (TextBox)sender;
            // DataString holds the item's current accepted value. It is used to restore the box if
            // the keystroke is rejected.
            var currentData = ii.DataString;
            // The text as it would be with the typed characters in place of the selection.
            var attemptToSetTo = txt.Text.Remove(txt.SelectionStart, txt.SelectionLength).Insert(txt.SelectionStart, e.Text);
            // For example, with a maximum of 2 bytes, typing "E" into "ABCD" gives "ABCDE", which
            // is 5 nibbles, more than the 4 allowed, so the input is rejected.
            uint length = Library.Hex.HexStringLengthInNibbles(attemptToSetTo);
            
            var status = CheckBinaryDataLength(ii, length, true);


            //This prevents the user from exceeding the maximum byte count; but allows the user to retype it.
            if (status != eLengthStatus.Over)
                return;
            else
            {
                // Marking the event handled keeps the typed text from being inserted after the
                // restore.
                InformUserOfInformationItemLengthIssues(ii, status, length);
                txt.Text = currentData;
                txt.CaretIndex = txt.Text.Length;
                e.Handled = true;
            }      
        }

        private void txtInfoItem_TextChanged(object sender, TextChangedEventArgs e)
        {
            //this is the data for this gesture
            var ii = (sender as FrameworkElement)?.DataContext as BinaryInformationItem;
            if (ii == null)
                return;

            //this is the UI element that the user is typing in
            var txt = (TextBox)sender;
            var currentData = txt.Text;
            uint length = Library.Hex.HexStringLengthInNibbles(currentData);

            var status = CheckBinaryDataLength(ii, length, true);
            
            // Data changes only while the text is in range. With min and max of 2 bytes, "ABC" (3
            // nibbles) leaves Data unchanged, while "ABCD" sets it to two bytes.
            if (status != eLengthStatus.Equal) return;
            ii.Data = Library.Hex.HexStringToByteArray(currentData);
            // The backup follows each accepted value, so LostFocus reverts to the last valid data
            // rather than the value from when the box gained focus.
            _editorInformationItemBytesPreModification = ii.Data;
        }
    }
}
