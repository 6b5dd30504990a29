using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Forms = System.Windows.Forms;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library
{
    /// <summary>
    /// File, folder and dialog helpers of the program.
    /// </summary>
    public static class FileIO
    {
        /// <summary>UTC time stamp for file and folder names, e.g. "2024-01-31_13-45-07_123".</summary>
        public static string TimeStampFilesUtc
        {
            get { return DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss_fff", CultureInfo.InvariantCulture); }
        }

        public static string CombinePaths(params string[] parts)
        {
            return Path.Combine(parts);
        }

        public static bool FileOrDirectoryExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public static bool IsDirectoryAndExists(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>
        /// True for an existing file whose extension is one of <paramref name="extensions"/>
        /// (".an2" style); null allows every extension.
        /// </summary>
        public static bool IsValidFilePath(string path, string[] extensions)
        {
            return File.Exists(path) && (extensions == null
                || extensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase));
        }

        public static string GetFileNameFromPath(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>The folder of the program's executable.</summary>
        public static string GetSystemDirectory()
        {
            return Path.GetDirectoryName(typeof(FileIO).Assembly.Location);
        }

        /// <summary>The file's bytes, or null when it cannot be read.</summary>
        public static byte[] Read(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string ReadTextFile(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>False when the file cannot be written.</summary>
        public static bool Write(string path, byte[] data)
        {
            try
            {
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Writes (or appends) text, creating the folder first; false when it fails.</summary>
        public static bool Write(string path, string text, bool append)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                if (append) File.AppendAllText(path, text);
                else File.WriteAllText(path, text);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An XML transaction starts with '&lt;' after any white space (and byte order mark).
        /// Throws when the file cannot be read.
        /// </summary>
        public static bool FileIsXml(string path)
        {
            using (var reader = new StreamReader(path, Encoding.UTF8, true))
            {
                int c;
                while ((c = reader.Read()) != -1)
                {
                    if (!char.IsWhiteSpace((char)c) && c != '\uFEFF') return c == '<';
                }
            }
            return false;
        }

        /// <summary>
        /// Serializes <paramref name="o"/> to "&lt;resultsDir&gt;/XML Output/&lt;configName&gt;/&lt;file name&gt;.xml"
        /// and returns that path.
        /// </summary>
        public static string XmlOutputNoTimeStamp(XmlSerializer serializer, string path, string resultsDir, string configName, object o)
        {
            var dir = Path.Combine(resultsDir, "XML Output", configName);
            Directory.CreateDirectory(dir);
            var xmlPath = Path.Combine(dir, Path.GetFileName(path) + ".xml");
            using (var writer = new StreamWriter(xmlPath))
            {
                serializer.Serialize(writer, o);
            }
            return xmlPath;
        }

        /// <summary>Appends the program's name and version as one line.</summary>
        public static void ApplicationNameAndVersion(StringBuilder sb)
        {
            var name = typeof(FileIO).Assembly.GetName();
            sb.AppendLine(string.Format("{0} Version {1}", name.Name, name.Version));
        }

        /// <summary>
        /// Appends the exception and its inner exceptions to ExceptionLog.txt in <paramref name="dir"/>;
        /// with <paramref name="alertUser"/> the user is told too.
        /// </summary>
        public static void LogAllExceptionMessage(Exception ex, bool alertUser, string dir)
        {
            var sb = new StringBuilder();
            sb.AppendLine(DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture));
            for (var e = ex; e != null; e = e.InnerException)
            {
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
            }
            sb.AppendLine(ex.StackTrace);
            Write(Path.Combine(dir, "ExceptionLog.txt"), sb.ToString(), true);
            if (alertUser) UI.WarnUser("Error", ex.Message);
        }

        public static void ReportFileAccessError(string path, Exception ex)
        {
            UI.WarnUser("File Not Accessible", string.Format("The file {0} could not be read: {1}", path, ex.Message));
        }

        /// <summary>Opens the file with the program Windows associates with it.</summary>
        public static void DisplayFile(string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ReportFileAccessError(path, ex);
            }
        }

        /// <summary>Shows the folder in Explorer when it exists; nothing otherwise.</summary>
        public static void OpenOutputFolderIfPossible(string path, bool minimized = false)
        {
            if (!Directory.Exists(path)) return;
            try
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + path + "\"")
                {
                    WindowStyle = minimized ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal
                });
            }
            catch (Exception)
            {
                // No Explorer: the folder is simply not shown.
            }
        }

        /// <summary>
        /// The default extension may be given as "*.bin", ".bin" or "bin"; "*.*" gives none.
        /// </summary>
        public static Forms.OpenFileDialog OpenFileDialog(bool multiselect, string defExt, string filter)
        {
            return new Forms.OpenFileDialog { Multiselect = multiselect, DefaultExt = defExt.TrimStart('*', '.'), Filter = filter };
        }

        public static Forms.SaveFileDialog SaveFileDialog(string defExt, string filter)
        {
            return new Forms.SaveFileDialog { DefaultExt = defExt.TrimStart('*', '.'), Filter = filter };
        }

        public static Forms.FolderBrowserDialog OpenFolderDialog()
        {
            return new Forms.FolderBrowserDialog();
        }
    }
}
