/*
 * Loads and checks the configuration tables on a background thread while the splash window shows
 * the version and progress messages, then hands off to the main window. The constructor starts the
 * worker; DoWork runs InitializeMyComponents, and its results go to static members of MainWindow.
 * Status text from the reader reaches the label through the Dispatcher. When the worker finishes,
 * the completed handler reads exitApplication, which is set on the worker thread. It then either
 * just closes the splash or opens MainWindow with the saved arguments first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput;
using Image = System.Windows.Controls.Image;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    public partial class Splash
    {
        /// <summary>
        /// Stays null when no arguments are passed, and MainWindow then receives null.
        /// </summary>
        private string[] CliArgs;
        private bool exitApplication = false;

        private readonly BackgroundWorker bWorker = new BackgroundWorker();
        public Splash(string[] args = null)
        {
            if (null != args)
            {
                CliArgs = args;
            }
            InitializeComponent();
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            LblVersion.Content = "Beta Version: " + assemblyVersion;
            bWorker.DoWork += bWorker_DoWork;
            bWorker.RunWorkerCompleted += bWorker_RunWorkerCompleted;
            // Started last, after the handlers are attached, so the completed handler is always
            // wired before the work can finish.
            bWorker.RunWorkerAsync();
        }

        private void InitializeMyComponents()
        {
            Controller.Instance();
            try
            {
                ANSI_PELSALIO_MRT_Reader reader = new ANSI_PELSALIO_MRT_Reader(Controller.ConfigurationPath, true);
                reader.StatusUpdatedEvent += UpdateStatusLabel;
                reader.ParseTables(true);
                // On table errors, an error file is written and the configuration is marked
                // invalid. The return leaves exitApplication false, so the main window still
                // opens.
                if (reader.ErrorReporter.MrtExceptionLog.TotalMrtExceptions != 0)
                {
                    // The name joins the setting, the config file name without extension and a UTC
                    // timestamp. For example, for a config file named tables.xml the result looks
                    // like "<setting>_tables_<stamp>.txt".
                    string mrtErrorFile = System.IO.Path.Combine(Controller.MrtOutputDirectory, MainWindow.ConfigurationDirectoryName, string.Format("{0}_{1}_{2}{3}", Properties.Settings.Default.MrtErrorFileName, System.IO.Path.GetFileNameWithoutExtension(Controller.ConfigurationPath), Library.FileIO.TimeStampFilesUtc, ".txt"));
                    MainWindow.ReportMrtConfigErrors(mrtErrorFile, reader.ErrorReporter);
                    MainWindow.ConfigurationInitializedCorrectly = false;
                    return;
                }
                if (MainWindow.ReportMrtSummaries)
                {
                    string mrtSummaryFile = System.IO.Path.Combine(Controller.MrtOutputDirectory, MainWindow.ConfigurationDirectoryName, string.Format("{0}_{1}_{2}{3}", Properties.Settings.Default.MrtSummaryFileName, System.IO.Path.GetFileNameWithoutExtension(Controller.ConfigurationPath), Library.FileIO.TimeStampFilesUtc, ".txt"));
                    FileOutput.WriteToFile(mrtSummaryFile, reader.AnsiPelsalioMrtSummaryReporter.Summary(), false);
                }                
                MainWindow.ValidConfigsInFile = new System.Collections.Generic.List<MrtConfig>(reader.MrtConfigs);                

            }
            catch (Exception ex)
            {
                // Any exception is logged beside the exe and shown; the main window is skipped
                // and the splash closes.
                Library.FileIO.LogAllExceptionMessage(ex, true, MainWindow.AppDir);
                // This is the only place that stops the main window from opening.
                exitApplication = true;
            }
        }

        private void UpdateStatusLabel(string statusMessage)
        {
            bool stringTooLong = statusMessage.Length > 100;
            // Example: a 150-character message becomes its first 97 characters plus "...", which
            // is 100 in all. A message of exactly 100 characters is kept whole.
            string message = (stringTooLong ? (statusMessage.Substring(0, 97) + "...") : statusMessage);
            // The handler can run on the worker thread during parsing, so the label is set through
            // the Dispatcher.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                               new Action(delegate { LblStatusMessages.Content = message; }));
        }

        private void bWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            InitializeMyComponents();
        }

        private void bWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (exitApplication)
            {
                Close();
            }
            else
            {
                // The main window is shown before the splash closes.
                MainWindow window = new MainWindow(CliArgs);
                window.Show();
                Close();
            }            
        }
    }
}
