using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading;
using System.Windows.Controls;
using GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.BatchStatistics;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    /// <summary>
    /// The state of the Batch tab: its table of files and configurations, its elements, its
    /// workers, and the figures of the current run.
    /// </summary>
    public class BatchInstance
    {
        /// <summary>One row per file; one column per configuration, then the path column.</summary>
        public DataTable DataTableOfFilesAndConfigsToTest { get; set; } = new DataTable();

        public BatchUiElements UiElements { get; } = new BatchUiElements();

        public BackgroundWorker LogLoaderBgw { get; } = new BackgroundWorker();

        public AbortableBackgroundWorker FileTesterBgw { get; } = new AbortableBackgroundWorker();

        /// <summary>Tests one file (row, results folder, path, worker, its DoWork arguments).</summary>
        public Action<DataRow, string, string, BackgroundWorker, CancelEventArgs> ProcessFile;

        public BatchTime Time { get; } = new BatchTime();

        /// <summary>The UTC time stamp that names the current run's folder.</summary>
        public string TimeStamp { get; set; }

        public List<string> FilePathsLoaded { get; set; } = new List<string>();

        /// <summary>Statistics by configuration column name.</summary>
        public Dictionary<string, BatchStats> BatchStats { get; } = new Dictionary<string, BatchStats>();

        /// <summary>The text of the result log last loaded for the output box.</summary>
        public string CurrentLog { get; set; }

        public string DefaultExt { get; set; }

        public string FileTypes { get; set; }

        public class BatchTime
        {
            public DateTime Start { get; set; }
            public DateTime Finish { get; set; }
        }

        /// <summary>The Batch tab's elements, as InitializeBatch assigns them.</summary>
        public class BatchUiElements
        {
            public DataGrid DataGrid { get; set; }
            public TextBox BatchOutput { get; set; }
            public Label UserMessage { get; set; }
            public ProgressBar ProgressBar { get; set; }
            public Label IndividualFileNumberOfTotal { get; set; }
            public Label IndividualFileNumberOfOk { get; set; }
            public Label IndividualFileNumberOfMessage { get; set; }
            public Label IndividualFileNumberOfWarn { get; set; }
            public Label IndividualFileNumberOfError { get; set; }
            public Label IndividualFileNumberOfCriticalError { get; set; }
            public Label IndividualFilePercentTotal { get; set; }
            public Label IndividualFilePercentOk { get; set; }
            public Label IndividualFilePercentMessage { get; set; }
            public Label IndividualFilePercentWarn { get; set; }
            public Label IndividualFilePercentError { get; set; }
            public Label IndividualFilePercentCriticalError { get; set; }
            public Button AddFilesButton { get; set; }
            public Button OpenFilesButton { get; set; }
            public Button TestFilesButton { get; set; }
            public Button ClearResultsButton { get; set; }
            public Button RemoveFilesButton { get; set; }
            public Button SearchOutputButton { get; set; }
            public Button StopTestingButton { get; set; }
        }

        /// <summary>
        /// A BackgroundWorker whose running DoWork can be stopped at once by Kill(), which aborts
        /// its thread; the run then completes as cancelled.
        /// </summary>
        public class AbortableBackgroundWorker : BackgroundWorker
        {
            private Thread _thread;

            protected override void OnDoWork(DoWorkEventArgs e)
            {
                _thread = Thread.CurrentThread;
                try
                {
                    base.OnDoWork(e);
                }
                catch (ThreadAbortException)
                {
                    e.Cancel = true;
                    // The pool thread goes on; the worker reports completion as usual.
                    Thread.ResetAbort();
                }
                finally
                {
                    _thread = null;
                }
            }

            public void Kill()
            {
                var thread = _thread;
                if (thread != null) thread.Abort();
            }
        }
    }
}
