using System.IO;
using System.Text;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.DisplayOutput
{
    /// <summary>
    /// Writes text files; the folders of the path are made as needed.
    /// </summary>
    public static class FileOutput
    {
        public static void WriteToFile(string path, string text)
        {
            WriteToFile(path, text, false);
        }

        public static void WriteToFile(string path, StringBuilder text)
        {
            WriteToFile(path, text.ToString(), false);
        }

        public static void WriteToFile(string path, string text, bool append)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            if (append)
            {
                File.AppendAllText(path, text);
            }
            else
            {
                File.WriteAllText(path, text);
            }
        }

        /// <summary>
        /// Writes the reporter's errors, one line each with its file and place.
        /// </summary>
        /// <param name="includeHeader">Start with the configuration path, the time and the error count.</param>
        /// <param name="append">Add to the end of an existing file instead of replacing it.</param>
        /// <param name="sortByFile">List the errors grouped by file instead of in the order found.</param>
        public static void WriteAnMrtErrorReport(string path, ANSI_PELSALIO_MRT_ErrorReporter reporter,
            bool includeHeader, bool append, bool sortByFile)
        {
            WriteToFile(path, reporter.Report(includeHeader, sortByFile), append);
        }
    }
}
