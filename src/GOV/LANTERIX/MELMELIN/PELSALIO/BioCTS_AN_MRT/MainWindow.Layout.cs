/*
 * Builds the main window's whole control tree in code: a menu above a TabControl with Batch,
 * Editor and Options tabs. Each named control is stored in an internal field so the rest of the
 * MainWindow partial class can read and update it. InitializeComponent calls one builder per tab.
 * Each builder creates its controls, wires their events to handlers defined elsewhere in the
 * class, and places them with the shared grid helpers at the bottom. The Editor tab's record list
 * is drawn by a chain of nested data templates (record, field, subfield, information item), each
 * binding an ItemsControl to a collection on the item above it.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Reporting;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Reporting;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using Binding = System.Windows.Data.Binding;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static readonly, so it is computed once when the type is first used.
        /// Controller.DefaultConfigurationPath builds its default path from it.
        /// </summary>
        public static readonly string AppDir = FileIO.GetSystemDirectory();

        public static bool ConfigurationInitializedCorrectly = true;
        private static readonly BatchStatLabels _batchStatLabels = new BatchStatLabels();

        public static AN_MRT_RecommendedNames AnMrtNames = new AN_MRT_RecommendedNames();
        public static BioCTS_AN_MRT_RecommendedNames BioCtsMrtNames = new BioCTS_AN_MRT_RecommendedNames();

        /// <summary>
        /// Members follow the order in which InitializeComponent adds the tabs, so each value's
        /// number equals that tab's index (Batch 0, TraditionalEditor 1, Options 2). Reordering the
        /// enum or the tabs alone breaks that match.
        /// </summary>
        public enum BioCtsTab
        {
            Batch,
            TraditionalEditor,
            Options
        }

        #region Editor

        public enum eLengthStatus
        {
            Over,
            Under,
            Equal
        }

        #endregion

        #region Layout

        /// <summary>
        /// These fields are assigned by the builder methods below, not by markup. They stay null
        /// until InitializeComponent has built their tab.
        /// </summary>
        internal MenuItem MnuFile;
        internal MenuItem MnuExit;
        internal MenuItem MnuHelp;
        internal MenuItem MnuAbout;
        internal TabControl TabControl;

        internal TabItem TabBatchTest;
        internal ToolBarPanel TbarBatch;
        internal Button BtnBatchOpenFiles;
        internal Button BtnBatchAddFiles;
        internal Button BtnBatchTestFiles;
        internal Button BtnBatchStopTesting;
        internal Button BtnBatchClearResults;
        internal Button BtnBatchRemoveFiles;
        internal Button BtnBatchSearchOutput;
        internal GroupBox GrpFilesUnderTest;
        internal DataGrid DgBatchStats;
        internal TextBlock LblBatchStatMessage;
        internal DataGrid DgBatchFiles;
        internal GridSplitter GsMainSplitter;
        internal Label LblNumberOfTotal;
        internal Label LblNumberOfOk;
        internal Label LblNumberOfMessage;
        internal Label LblNumberOfWarn;
        internal Label LblNumberOfError;
        internal Label LblNumberOfCriticalError;
        internal Label LblPercentTotal;
        internal Label LblPercentOk;
        internal Label LblPercentMessage;
        internal Label LblPercentWarn;
        internal Label LblPercentError;
        internal Label LblPercentCriticalError;
        internal TextBox TxtBatchOutput;
        internal StatusBar SbarMain;
        internal Label SbarVersion;
        internal ProgressBar SbarProgress;
        internal Label SbarUserMessage;
        internal Hyperlink SbarBatchConfigurationPath;

        internal TabItem TabEdit;
        internal ToolBarPanel TbarEditor;
        internal Button BtnEditorOpen;
        internal Button BtnEditorSave;
        internal Button BtnEditorTest;
        internal Button BtnEditorReloadFromDisk;
        internal Button BtnEditorAutoFix;
        internal Button BtnEditorSortRecords;
        internal Button BtnEditorOrganizeRecords;
        internal Button BtnEditorAddRecord;
        internal Button BtnEditorWizard;
        internal ComboBox ComboBoxEditorSelectedCts;
        internal TextBox TxtPath;
        internal TextBox TxtFileSize;
        internal TextBox TxtFileHash;
        internal TextBox TxtMemoryHash;
        internal GroupBox EditorGroupBox;
        internal Expander ExpTransaction;
        internal Image ImgTransResult;
        internal TextBlock TransTitle;
        internal ItemsControl IcTransResults;
        internal ItemsControl IcRecords;
        internal Label LblOverallResults;
        internal StatusBar SbarEditorMain;
        internal Label SbarEditorVersion;
        internal Label SbarEditorSelectedConfigurationName;
        internal Hyperlink SbarEditConfigurationPath;

        internal TabItem TabOptions;
        internal Grid OptionsGrid;
        internal Grid DataGridConfigs;
        internal TextBox TxtConfigurationPath;
        internal Button BtnBrowseForConfigurationPath;
        internal Grid GridConfigsSelected;
        internal TextBlock ConfigsSelectAll;
        internal TextBlock ConfigsDeselectAll;
        internal TextBlock LblConfigurationStatusMessages;
        internal TextBox TxtMrtOutputDirectory;
        internal Button BtnOptionsMrtOutputBrowse;
        internal TextBlock LblMrtOutputDirExplain;
        internal TextBlock LblMrtTimestampExplain;
        internal TextBox TxtOutputDirectory;
        internal Button BtnOptionsOutputDirectoryBrowse;
        internal TextBlock LblOutputDirExplain;
        internal TextBlock LblTimestampExplain;
        internal CheckBox ChkDisplayFolder;
        internal CheckBox ChkDisplayFolderMin;
        internal CheckBox ChkXmlOutput;
        internal CheckBox ErrorsOnly;
        internal CheckBox ChkReportMRTSummaries;
        internal CheckBox ChkRunLevel2Tests;

        /// <summary>
        /// The menu is docked to the top. The TabControl is the DockPanel's last child, so it fills
        /// the rest of the window, because DockPanel fills with its last child by default. All
        /// three tabs are fully built before the panel becomes the window's Content.
        /// </summary>
        private void InitializeComponent()
        {
            MnuExit = new MenuItem { Header = "Exit" };
            MnuExit.Click += MnuExit_Click;
            MnuFile = new MenuItem { Header = "File" };
            MnuFile.Items.Add(MnuExit);

            MnuAbout = new MenuItem { Header = "About" };
            MnuAbout.Click += MnuAbout_Click;
            MnuHelp = new MenuItem { Header = "Help" };
            MnuHelp.Items.Add(MnuAbout);

            var menu = new Menu();
            menu.Items.Add(MnuFile);
            menu.Items.Add(MnuHelp);
            DockPanel.SetDock(menu, Dock.Top);

            TabControl = new TabControl();
            TabControl.SelectionChanged += TabControl_SelectionChanged;
            TabControl.Items.Add(BuildBatchTab());
            TabControl.Items.Add(BuildEditorTab());
            TabControl.Items.Add(BuildOptionsTab());

            var root = new DockPanel();
            root.Children.Add(menu);
            root.Children.Add(TabControl);
            Content = root;
        }

        /// <summary>
        /// Lays out the Batch tab as a six-row grid: toolbar, files group, splitter, statistics
        /// table, output text and status bar.
        /// </summary>
        private TabItem BuildBatchTab()
        {
            // CreateToolBarButton also attaches Button_IsEnabledChanged, so each of these buttons
            // reports changes to its enabled state.
            BtnBatchOpenFiles = CreateToolBarButton("Open Files", BtnBatchOpenFiles_Click);
            BtnBatchAddFiles = CreateToolBarButton("Add Files", BtnBatchAddFiles_Click);
            BtnBatchTestFiles = CreateToolBarButton("Test Files", BtnBatchTestFiles_Click);
            BtnBatchStopTesting = CreateToolBarButton("Stop Testing", BtnBatchStopTesting_Click);
            BtnBatchClearResults = CreateToolBarButton("Clear Results", BtnBatchClearResults_Click);
            BtnBatchRemoveFiles = CreateToolBarButton("Remove Files", BtnBatchRemoveFiles_Click);
            BtnBatchSearchOutput = CreateToolBarButton("Search Output", BtnBatchSearchOutput_Click);

            TbarBatch = new ToolBarPanel { Orientation = Orientation.Horizontal };
            TbarBatch.Children.Add(BtnBatchOpenFiles);
            TbarBatch.Children.Add(BtnBatchAddFiles);
            TbarBatch.Children.Add(BtnBatchTestFiles);
            TbarBatch.Children.Add(BtnBatchStopTesting);
            TbarBatch.Children.Add(BtnBatchClearResults);
            TbarBatch.Children.Add(BtnBatchRemoveFiles);
            TbarBatch.Children.Add(BtnBatchSearchOutput);

            DgBatchStats = new DataGrid { IsReadOnly = true };
            LblBatchStatMessage = new TextBlock { TextWrapping = TextWrapping.Wrap };

            // The drag handlers use the Preview events, which tunnel from the window down. The
            // grid therefore handles a drag before any cell or child element inside it sees it.
            DgBatchFiles = new DataGrid { AllowDrop = true, IsReadOnly = true };
            DgBatchFiles.ContextMenuOpening += DgBatchFilesTrad_OnContextMenuOpening;
            DgBatchFiles.PreviewDrop += DgBatchFiles_Drop;
            DgBatchFiles.PreviewDragEnter += DgBatchFiles_PreviewDragEnter;
            // One cell is one file under one configuration; row selections show the same results.
            DgBatchFiles.SelectionUnit = DataGridSelectionUnit.Cell;
            DgBatchFiles.SelectionChanged += DgBatchFiles_SelectionChanged;

            // DataGrid creates its cells itself, so the cell mouse handlers are attached through
            // EventSetters in a cell style. Every generated cell, including rows added later, gets
            // all three handlers.
            var cellStyle = new Style(typeof(DataGridCell));
            cellStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonUpEvent,
                new MouseButtonEventHandler(DataGridCell_PreviewMouseLeftButtonUp)));
            cellStyle.Setters.Add(new EventSetter(UIElement.PreviewMouseRightButtonDownEvent,
                new MouseButtonEventHandler(DgBatchFileCell_OnPreviewMouseRightButtonDown)));
            cellStyle.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent,
                new MouseButtonEventHandler(DgBatchFilesCell_MouseDoubleClick)));
            DgBatchFiles.CellStyle = cellStyle;

            // The grid's ContextMenuOpening handler, wired above, is raised before this menu
            // opens.
            var contextMenu = new ContextMenu();
            contextMenu.Items.Add(CreateMenuItem("Open Results", ContextMenuOpenResultsTrad_Click));
            contextMenu.Items.Add(CreateMenuItem("Open XML Results", ContextMenuOpenXmlResultsTrad_Click));
            contextMenu.Items.Add(CreateMenuItem("Open Results Folder", ContextMenuOpenResultFolderTrad_Click));
            contextMenu.Items.Add(CreateMenuItem("Open Source", ContextMenuOpenSourceTrad_Click));
            contextMenu.Items.Add(CreateMenuItem("Open Source Folder", ContextMenuOpenSourceFolderTrad_Click));
            contextMenu.Items.Add(CreateMenuItem("Open In Editor", ContextMenuOpenInEditor_Click));
            DgBatchFiles.ContextMenu = contextMenu;

            // The statistics grid and message are docked to the top. The files grid is added last,
            // so it takes the remaining height.
            var filesPanel = new DockPanel();
            DockPanel.SetDock(DgBatchStats, Dock.Top);
            DockPanel.SetDock(LblBatchStatMessage, Dock.Top);
            filesPanel.Children.Add(DgBatchStats);
            filesPanel.Children.Add(LblBatchStatMessage);
            filesPanel.Children.Add(DgBatchFiles);

            GrpFilesUnderTest = new GroupBox { Header = "Files Under Test", Content = filesPanel };

            // Stretch alignment with a height of 5 makes a full-width bar. ResizeDirection Rows
            // means dragging it changes row heights, not column widths.
            GsMainSplitter = new GridSplitter
            {
                Height = 5,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ResizeDirection = GridResizeDirection.Rows
            };

            LblNumberOfTotal = new Label();
            LblNumberOfOk = new Label();
            LblNumberOfMessage = new Label();
            LblNumberOfWarn = new Label();
            LblNumberOfError = new Label();
            LblNumberOfCriticalError = new Label();
            LblPercentTotal = new Label();
            LblPercentOk = new Label();
            LblPercentMessage = new Label();
            LblPercentWarn = new Label();
            LblPercentError = new Label();
            LblPercentCriticalError = new Label();

            // These three arrays are parallel: index i fills column i, with the header in row 0,
            // the count in row 1 and the percentage in row 2. For example, column 3 shows
            // "Warning" above LblNumberOfWarn above LblPercentWarn. The arrays must keep the same
            // length and order.
            var statHeaders = new[] { "Total", "OK", "Message", "Warning", "Error", "Critical Error" };
            var statCounts = new[]
            {
                LblNumberOfTotal, LblNumberOfOk, LblNumberOfMessage,
                LblNumberOfWarn, LblNumberOfError, LblNumberOfCriticalError
            };
            var statPercents = new[]
            {
                LblPercentTotal, LblPercentOk, LblPercentMessage,
                LblPercentWarn, LblPercentError, LblPercentCriticalError
            };

            var statsGrid = new Grid();
            // Three auto-sized rows: headers, counts, percentages.
            for (var row = 0; row < 3; row++)
            {
                statsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            // The column count follows statHeaders.Length. New ColumnDefinitions default to one
            // star each, so the six columns share the width equally.
            for (var column = 0; column < statHeaders.Length; column++)
            {
                statsGrid.ColumnDefinitions.Add(new ColumnDefinition());
                AddToGrid(statsGrid, new Label { Content = statHeaders[column] }, 0, column);
                AddToGrid(statsGrid, statCounts[column], 1, column);
                AddToGrid(statsGrid, statPercents[column], 2, column);
            }

            TxtBatchOutput = new TextBox
            {
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            // Whenever the output text is replaced, the search starts again from its top.
            TxtBatchOutput.TextChanged += (o, args) => { if (_search != null) _search.LastIndex = 0; };

            SbarVersion = new Label();
            var homeLink = new Hyperlink(new Run("Home"));
            homeLink.RequestNavigate += Handle_OnRequestNavigate;
            SbarProgress = new ProgressBar { Width = 150, Height = 16 };
            SbarUserMessage = new Label();
            // Created with no inlines, so this link shows no text until some is added.
            SbarBatchConfigurationPath = new Hyperlink();
            SbarBatchConfigurationPath.RequestNavigate += HandleFile_RequestNavigate;

            SbarMain = new StatusBar();
            SbarMain.Items.Add(new StatusBarItem { Content = SbarVersion });
            SbarMain.Items.Add(new StatusBarItem { Content = new TextBlock(homeLink) });
            SbarMain.Items.Add(new StatusBarItem { Content = SbarProgress });
            SbarMain.Items.Add(new StatusBarItem { Content = SbarUserMessage });
            SbarMain.Items.Add(new StatusBarItem { Content = new TextBlock(SbarBatchConfigurationPath) });

            // All rows start auto-sized. Rows 1 and 4 are then set to one star each, so the files
            // group and the output text split the height left after the toolbar, splitter,
            // statistics and status bar.
            var grid = CreateRowGrid(6);
            grid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
            grid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);
            AddToGrid(grid, TbarBatch, 0, 0);
            AddToGrid(grid, GrpFilesUnderTest, 1, 0);
            AddToGrid(grid, GsMainSplitter, 2, 0);
            AddToGrid(grid, statsGrid, 3, 0);
            AddToGrid(grid, TxtBatchOutput, 4, 0);
            AddToGrid(grid, SbarMain, 5, 0);

            TabBatchTest = new TabItem { Header = "Batch", Content = grid };
            return TabBatchTest;
        }

        /// <summary>
        /// Lays out the Editor tab as a five-row grid: toolbar, file details, scrolling record
        /// editor, overall result label and status bar.
        /// </summary>
        private TabItem BuildEditorTab()
        {
            // Open is built directly rather than through CreateToolBarButton. It gets its Click
            // handler but not the IsEnabledChanged handler that the other toolbar buttons get.
            BtnEditorOpen = new Button { Content = "Open" };
            BtnEditorOpen.Click += BtnEditorOpen_Click;
            BtnEditorSave = CreateToolBarButton("Save", BtnEditorSave_Click);
            BtnEditorTest = CreateToolBarButton("Test", BtnEditorTest_Click);
            BtnEditorReloadFromDisk = CreateToolBarButton("Reload", BtnEditorReloadFromDisk_Click);
            BtnEditorAutoFix = CreateToolBarButton("Auto Fix", BtnEditorAutoFix_Click);
            BtnEditorSortRecords = CreateToolBarButton("Sort Records", BtnEditorSortRecords_Click);
            BtnEditorOrganizeRecords = CreateToolBarButton("Organize Records", BtnEditorOrganizeRecords_Click);
            BtnEditorAddRecord = CreateToolBarButton("Add Record", BtnEditorAddRecord_Click);
            BtnEditorWizard = new Button { Content = "Wizard" };

            ComboBoxEditorSelectedCts = new ComboBox { MinWidth = 200 };
            ComboBoxEditorSelectedCts.SelectionChanged += ComboBoxEditorSelectedCts_SelectionChanged;

            TbarEditor = new ToolBarPanel { Orientation = Orientation.Horizontal };
            TbarEditor.Children.Add(BtnEditorOpen);
            TbarEditor.Children.Add(BtnEditorSave);
            TbarEditor.Children.Add(BtnEditorTest);
            TbarEditor.Children.Add(BtnEditorReloadFromDisk);
            TbarEditor.Children.Add(BtnEditorAutoFix);
            TbarEditor.Children.Add(BtnEditorSortRecords);
            TbarEditor.Children.Add(BtnEditorOrganizeRecords);
            TbarEditor.Children.Add(BtnEditorAddRecord);
            TbarEditor.Children.Add(BtnEditorWizard);
            TbarEditor.Children.Add(ComboBoxEditorSelectedCts);

            TxtPath = new TextBox { IsReadOnly = true };
            TxtFileSize = new TextBox { IsReadOnly = true };
            TxtFileHash = new TextBox { IsReadOnly = true };
            TxtMemoryHash = new TextBox { IsReadOnly = true };

            // Labels and boxes are paired by index, one pair per row. For example, row 2 shows
            // "File Hash" beside TxtFileHash. Column 0 sizes to the widest label, and column 1
            // takes the remaining width.
            var fileInfoLabels = new[] { "Path", "File Size", "File Hash", "Memory Hash" };
            var fileInfoBoxes = new[] { TxtPath, TxtFileSize, TxtFileHash, TxtMemoryHash };
            var fileInfoGrid = new Grid();
            fileInfoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            fileInfoGrid.ColumnDefinitions.Add(new ColumnDefinition());
            for (var row = 0; row < fileInfoLabels.Length; row++)
            {
                fileInfoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                AddToGrid(fileInfoGrid, new Label { Content = fileInfoLabels[row] }, row, 0);
                AddToGrid(fileInfoGrid, fileInfoBoxes[row], row, 1);
            }

            // The expander's header is a horizontal strip of a 16 by 16 result image followed by
            // the title. The expander's body lists the transaction results.
            ImgTransResult = new Image { Width = 16, Height = 16 };
            TransTitle = new TextBlock();
            var transHeader = new StackPanel { Orientation = Orientation.Horizontal };
            transHeader.Children.Add(ImgTransResult);
            transHeader.Children.Add(TransTitle);

            IcTransResults = new ItemsControl();
            ExpTransaction = new Expander { Header = transHeader, Content = IcTransResults };

            // Each item shown here is drawn with the nested record template, so fields, subfields
            // and information items appear beneath their record.
            IcRecords = new ItemsControl { ItemTemplate = BuildRecordTemplate() };

            var recordsPanel = new StackPanel();
            recordsPanel.Children.Add(ExpTransaction);
            recordsPanel.Children.Add(IcRecords);

            EditorGroupBox = new GroupBox { Header = "Records", Content = recordsPanel };

            // The drop handlers are on the ScrollViewer rather than on EditorGroupBox, so a drop
            // anywhere over the scrolled content reaches them.
            var editorScroll = new ScrollViewer
            {
                AllowDrop = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = EditorGroupBox
            };
            // PreviewDrop tunnels first and Drop bubbles afterwards. If the preview handler marks
            // the event handled, EditorGroupBox_Drop is not called.
            editorScroll.Drop += EditorGroupBox_Drop;
            editorScroll.PreviewDrop += PreviewEditorGroupBox_Drop;
            // One file only: the drag shows no drop effect for anything else.
            editorScroll.PreviewDragEnter += GroupBox_PreviewDragEnter;
            // The same handler runs on every drag-over as well, so the effect it sets is applied
            // again as the pointer moves.
            editorScroll.PreviewDragOver += GroupBox_PreviewDragEnter;

            LblOverallResults = new Label();

            SbarEditorVersion = new Label();
            var homeLink = new Hyperlink(new Run("Home"));
            homeLink.RequestNavigate += Handle_OnRequestNavigate;
            SbarEditorSelectedConfigurationName = new Label();
            SbarEditConfigurationPath = new Hyperlink();
            SbarEditConfigurationPath.RequestNavigate += HandleFile_RequestNavigate;

            SbarEditorMain = new StatusBar();
            SbarEditorMain.Items.Add(new StatusBarItem { Content = SbarEditorVersion });
            SbarEditorMain.Items.Add(new StatusBarItem { Content = new TextBlock(homeLink) });
            SbarEditorMain.Items.Add(new StatusBarItem { Content = SbarEditorSelectedConfigurationName });
            SbarEditorMain.Items.Add(new StatusBarItem { Content = new TextBlock(SbarEditConfigurationPath) });

            // Only row 2, the scrolling record editor, gets a star height. The other rows size to
            // their content.
            var grid = CreateRowGrid(5);
            grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            AddToGrid(grid, TbarEditor, 0, 0);
            AddToGrid(grid, fileInfoGrid, 1, 0);
            AddToGrid(grid, editorScroll, 2, 0);
            AddToGrid(grid, LblOverallResults, 3, 0);
            AddToGrid(grid, SbarEditorMain, 4, 0);

            TabEdit = new TabItem { Header = "Editor", Content = grid };
            return TabEdit;
        }

        /// <summary>
        /// Stacks four group boxes (configurations, MRT output folder, output folder, output check
        /// boxes) inside a vertically scrolling viewer.
        /// </summary>
        private TabItem BuildOptionsTab()
        {
            TxtConfigurationPath = new TextBox();
            BtnBrowseForConfigurationPath = new Button { Content = "Browse..." };
            BtnBrowseForConfigurationPath.Click += BtnBrowseForConfigurationPath_OnClick;

            var selectAllLink = new Hyperlink(new Run("Select All"));
            selectAllLink.Click += ConfigsSelectAll_OnClick;
            ConfigsSelectAll = new TextBlock(selectAllLink);

            var deselectAllLink = new Hyperlink(new Run("Deselect All"));
            deselectAllLink.Click += ConfigsDeselectAll_OnClick;
            ConfigsDeselectAll = new TextBlock(deselectAllLink) { Margin = new Thickness(10, 0, 0, 0) };

            // The links get a row of their own: UpdateCheckBoxConfigs clears GridConfigsSelected.
            GridConfigsSelected = new Grid();
            var selectLinksGrid = new Grid();
            selectLinksGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            selectLinksGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            AddToGrid(selectLinksGrid, ConfigsSelectAll, 0, 0);
            AddToGrid(selectLinksGrid, ConfigsDeselectAll, 0, 1);

            LblConfigurationStatusMessages = new TextBlock { TextWrapping = TextWrapping.Wrap };

            // Despite its name this is a plain Grid with four auto rows: the path and Browse
            // button, the configuration selection grid, the select links, and the status text.
            DataGridConfigs = CreateRowGrid(4);
            AddToGrid(DataGridConfigs, CreateBrowsePanel(TxtConfigurationPath, BtnBrowseForConfigurationPath), 0, 0);
            AddToGrid(DataGridConfigs, GridConfigsSelected, 1, 0);
            AddToGrid(DataGridConfigs, selectLinksGrid, 2, 0);
            AddToGrid(DataGridConfigs, LblConfigurationStatusMessages, 3, 0);

            TxtMrtOutputDirectory = new TextBox();
            // Unlike TxtConfigurationPath, both output folder boxes report edits to DirtyOptions.
            // TextChanged also fires when code sets Text, not only when the user types.
            TxtMrtOutputDirectory.TextChanged += DirtyOptions;
            BtnOptionsMrtOutputBrowse = new Button { Content = "Browse..." };
            BtnOptionsMrtOutputBrowse.Click += BtnOptionsMrtOutputBrowse_Click;
            LblMrtOutputDirExplain = new TextBlock { TextWrapping = TextWrapping.Wrap };
            LblMrtTimestampExplain = new TextBlock { TextWrapping = TextWrapping.Wrap };

            var mrtOutputPanel = new StackPanel();
            mrtOutputPanel.Children.Add(CreateBrowsePanel(TxtMrtOutputDirectory, BtnOptionsMrtOutputBrowse));
            mrtOutputPanel.Children.Add(LblMrtOutputDirExplain);
            mrtOutputPanel.Children.Add(LblMrtTimestampExplain);

            TxtOutputDirectory = new TextBox();
            TxtOutputDirectory.TextChanged += DirtyOptions;
            BtnOptionsOutputDirectoryBrowse = new Button { Content = "Browse..." };
            BtnOptionsOutputDirectoryBrowse.Click += BtnOptionsOutputDirectoryBrowse_Click;
            LblOutputDirExplain = new TextBlock { TextWrapping = TextWrapping.Wrap };
            LblTimestampExplain = new TextBlock { TextWrapping = TextWrapping.Wrap };

            var outputPanel = new StackPanel();
            outputPanel.Children.Add(CreateBrowsePanel(TxtOutputDirectory, BtnOptionsOutputDirectoryBrowse));
            outputPanel.Children.Add(LblOutputDirExplain);
            outputPanel.Children.Add(LblTimestampExplain);

            // Each check box reports to DirtyOptions through Click. Click is raised by user
            // toggles but not when code sets IsChecked, so loading option values programmatically
            // does not call DirtyOptions.
            ChkDisplayFolder = CreateOptionCheckBox("Display output folder");
            ChkDisplayFolderMin = CreateOptionCheckBox("Display output folder minimized");
            ChkXmlOutput = CreateOptionCheckBox("XML output");
            ErrorsOnly = CreateOptionCheckBox("Errors only");
            ChkReportMRTSummaries = CreateOptionCheckBox("Report MRT summaries");
            ChkRunLevel2Tests = CreateOptionCheckBox("Run level 2 tests");

            var checkBoxPanel = new StackPanel();
            checkBoxPanel.Children.Add(ChkDisplayFolder);
            checkBoxPanel.Children.Add(ChkDisplayFolderMin);
            checkBoxPanel.Children.Add(ChkXmlOutput);
            checkBoxPanel.Children.Add(ErrorsOnly);
            checkBoxPanel.Children.Add(ChkReportMRTSummaries);
            checkBoxPanel.Children.Add(ChkRunLevel2Tests);

            OptionsGrid = CreateRowGrid(4);
            AddToGrid(OptionsGrid, new GroupBox { Header = "Configurations", Content = DataGridConfigs }, 0, 0);
            AddToGrid(OptionsGrid, new GroupBox { Header = "MRT Output Directory", Content = mrtOutputPanel }, 1, 0);
            AddToGrid(OptionsGrid, new GroupBox { Header = "Output Directory", Content = outputPanel }, 2, 0);
            AddToGrid(OptionsGrid, new GroupBox { Header = "Output", Content = checkBoxPanel }, 3, 0);

            TabOptions = new TabItem
            {
                Header = "Options",
                Content = new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = OptionsGrid
                }
            };
            return TabOptions;
        }

        /// <summary>
        /// FrameworkElementFactory trees are blueprints: every record item gets its own StackPanel
        /// with a header row and a nested ItemsControl. Binding paths such as "RecordType" and
        /// "Fields" resolve against that record, which is each generated element's DataContext.
        /// </summary>
        private DataTemplate BuildRecordTemplate()
        {
            var header = new FrameworkElementFactory(typeof(StackPanel));
            header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            header.AppendChild(CreateTextFactory("RecordType"));
            // The handler receives the generated button as sender, and that button's inherited
            // DataContext is the record it belongs to.
            header.AppendChild(CreateButtonFactory("Remove Record", BtnRemoveRecord_OnClick));
            header.AppendChild(CreateButtonFactory("Add Field", BtnAddField_OnClick));
            header.AppendChild(CreateButtonFactory("Sort Fields", BtnSortFields_OnClick));
            header.AppendChild(CreateButtonFactory("Organize Fields", BtnOrganizeFields_OnClick));
            header.AppendChild(CreateButtonFactory("Show Image", BtnShowRecordImage_OnClick));

            var fields = new FrameworkElementFactory(typeof(ItemsControl));
            fields.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Fields"));
            fields.SetValue(ItemsControl.ItemTemplateProperty, BuildFieldTemplate());

            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.AppendChild(header);
            root.AppendChild(fields);

            return new DataTemplate { VisualTree = root };
        }

        /// <summary>
        /// Same pattern one level down: each field shows its Name and two buttons, then lists the
        /// field's SubFields with the subfield template.
        /// </summary>
        private DataTemplate BuildFieldTemplate()
        {
            var header = new FrameworkElementFactory(typeof(StackPanel));
            header.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            header.AppendChild(CreateTextFactory("Name"));
            header.AppendChild(CreateButtonFactory("Delete Field", BtnDeleteField_OnClick));
            header.AppendChild(CreateButtonFactory("Modify Subfields", BtnModifySubFields_OnClick));

            var subFields = new FrameworkElementFactory(typeof(ItemsControl));
            subFields.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("SubFields"));
            subFields.SetValue(ItemsControl.ItemTemplateProperty, BuildSubFieldTemplate());

            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.AppendChild(header);
            root.AppendChild(subFields);

            return new DataTemplate { VisualTree = root };
        }

        /// <summary>
        /// A subfield is drawn as just its information items, laid out left to right. For example,
        /// a subfield with three items shows three text boxes, each with its buttons, in one row.
        /// </summary>
        private DataTemplate BuildSubFieldTemplate()
        {
            // Used only as the blueprint for the ItemsPanelTemplate below, which turns the default
            // vertical list into a horizontal one.
            var itemsPanel = new FrameworkElementFactory(typeof(StackPanel));
            itemsPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var informationItems = new FrameworkElementFactory(typeof(ItemsControl));
            informationItems.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("InformationItems"));
            informationItems.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(itemsPanel));
            informationItems.SetValue(ItemsControl.ItemTemplateProperty, BuildInformationItemTemplate());

            return new DataTemplate { VisualTree = informationItems };
        }

        private DataTemplate BuildInformationItemTemplate()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox));
            // TextBox.Text binds two-way by default and updates its source on lost focus. Typed
            // text therefore reaches the item's Value when the box loses focus, not on each
            // keystroke.
            textBox.SetBinding(TextBox.TextProperty, new Binding("Value"));
            // Written as 60.0 because FrameworkElementFactory.SetValue requires the property's
            // exact type, which for MinWidth is double. A plain integer 60 is rejected.
            textBox.SetValue(FrameworkElement.MinWidthProperty, 60.0);
            // Preview command events tunnel before the text box runs its own command logic, so
            // HandleCanExecute sees commands such as Paste first.
            textBox.AddHandler(CommandManager.PreviewCanExecuteEvent, new CanExecuteRoutedEventHandler(HandleCanExecute));
            // PreviewTextInput arrives before the typed characters are inserted into the box.
            textBox.AddHandler(UIElement.PreviewTextInputEvent, new TextCompositionEventHandler(txtInfoItem_PreviewTextInput));
            textBox.AddHandler(UIElement.LostFocusEvent, new RoutedEventHandler(txtInfoItem_LostFocus));
            textBox.AddHandler(UIElement.GotFocusEvent, new RoutedEventHandler(txtInfoItem_GotFocus));
            textBox.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(txtInfoItem_TextChanged));

            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            root.AppendChild(textBox);
            root.AppendChild(CreateButtonFactory("Load", BtnLoadIiData_Click));
            root.AppendChild(CreateButtonFactory("Save", BtnSaveIiData_Click));
            root.AppendChild(CreateButtonFactory("Display/Modify", BtnDisplayOrModifyData_Click));

            return new DataTemplate { VisualTree = root };
        }

        /// <summary>
        /// Every toolbar button made here shares Button_IsEnabledChanged as well as its own Click
        /// handler.
        /// </summary>
        private Button CreateToolBarButton(string content, RoutedEventHandler click)
        {
            var button = new Button { Content = content };
            button.Click += click;
            button.IsEnabledChanged += Button_IsEnabledChanged;
            return button;
        }

        private static MenuItem CreateMenuItem(string header, RoutedEventHandler click)
        {
            var menuItem = new MenuItem { Header = header };
            menuItem.Click += click;
            return menuItem;
        }

        private CheckBox CreateOptionCheckBox(string content)
        {
            var checkBox = new CheckBox { Content = content };
            checkBox.Click += DirtyOptions;
            return checkBox;
        }

        /// <summary>
        /// The button is docked right and added first. The text box is added last, so it fills the
        /// remaining width.
        /// </summary>
        private static DockPanel CreateBrowsePanel(TextBox textBox, Button button)
        {
            var panel = new DockPanel();
            DockPanel.SetDock(button, Dock.Right);
            panel.Children.Add(button);
            panel.Children.Add(textBox);
            return panel;
        }

        /// <summary>
        /// A handler added to a factory is attached to every button generated from it, so one
        /// handler serves all records, fields or items.
        /// </summary>
        private static FrameworkElementFactory CreateButtonFactory(string content, RoutedEventHandler click)
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, content);
            button.AddHandler(ButtonBase.ClickEvent, click);
            return button;
        }

        /// <summary>
        /// The bound path is read from each generated element's DataContext, that is, from the item
        /// being displayed.
        /// </summary>
        private static FrameworkElementFactory CreateTextFactory(string path)
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(path));
            return text;
        }

        /// <summary>
        /// Creates rowCount auto-height rows and the single default column. Callers switch chosen
        /// rows to star heights afterwards.
        /// </summary>
        private static Grid CreateRowGrid(int rowCount)
        {
            var grid = new Grid();
            for (var row = 0; row < rowCount; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            return grid;
        }

        /// <summary>
        /// Grid clamps a row or column index beyond its definitions to the last one. For example,
        /// row 5 in a four-row grid lands in row 3, so callers must create enough rows first.
        /// </summary>
        private static void AddToGrid(Grid grid, UIElement element, int row, int column)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
        }

        #endregion
    }
}
