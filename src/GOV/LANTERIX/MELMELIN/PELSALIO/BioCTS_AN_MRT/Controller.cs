/*
 * Keeps one lazily created Controller and exposes the stored configuration file path and MRT
 * output folder as static properties backed by application settings. Creating the instance runs
 * LoadModules. When the executing assembly's folder can be resolved, LoadModules replaces any
 * stored path that no longer exists with its default, so later reads return a location that
 * existed at startup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    public class Controller
    {
        public const string DefaultFormat = "(None)";

        /// <summary>
        /// Set on the first call to Instance and reused after that. The constructor is private, so
        /// Instance is the only way to get a Controller.
        /// </summary>
        private static Controller _instance;

        private Controller()
        {
            LoadModules();
        }

        public static string ConfigurationPath
        {
            get { return Properties.Settings.Default.ConfigurationPath; }
            // A value that names no existing file is replaced by DefaultConfigurationPath before
            // it is saved. The default itself is not checked, so it is stored even if that file is
            // absent. Every set writes the settings to disk at once.
            set
            {
                var path = File.Exists(value)
                    ? value
                    : DefaultConfigurationPath;
                Properties.Settings.Default.ConfigurationPath = path;
                Properties.Settings.Default.Save();
            }
        }

        public static string DefaultConfigurationPath
        {
            get
            {
                // For example, with AppDir at C:\App this gives
                // C:\App\configurations\default\configurations.xml.
                return FileIO.CombinePaths(MainWindow.AppDir, "configurations", "default", "configurations.xml");
            }
        }

        public static string DefaultMrtErrorFileName
        {
            get { return "MrtErrorLog.txt"; }
        }

        public static string DefaultMrtOutputDirectory
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
        }

        public static string MrtOutputDirectory
        {
            get { return Properties.Settings.Default.MrtOutputPath; }
            // Same rule as ConfigurationPath, but checked with Directory.Exists: a folder that
            // does not exist becomes the current user's desktop.
            set
            {
                var folder = Directory.Exists(value)
                    ? value
                    : DefaultMrtOutputDirectory;
                Properties.Settings.Default.MrtOutputPath = folder;
                Properties.Settings.Default.Save();
            }
        }

        public static Controller Instance()
        {
            return _instance ?? (_instance = new Controller());
        }

        // http://www.codeproject.com/Articles/8549/Using-C-to-make-an-NUnit-like-application#regKeys
        private static string GetFolderInExecutingAssembly(string folderName)
        {
            var asm = Assembly.GetExecutingAssembly();
            var location = Path.GetDirectoryName(asm.Location);
            string path = null;

            // Path.GetDirectoryName gives null for a root or empty location. That null is returned
            // unchanged and means there is no module folder.
            if (location != null)
            {
                path = Path.Combine(location, folderName);
            }

            return path;
        }

        private static string GetModuleFolder()
        {
            // Combining with an empty string leaves the assembly's own folder unchanged.
            return GetFolderInExecutingAssembly(String.Empty);
        }

        private static IEnumerable<string> HashToList(IDictionary table)
        {
            var vals = new List<string>();
            vals.AddRange(table.Keys.Cast<object>().Select(key => key.ToString()));
            return vals;
        }

        /// <summary>
        /// Runs once, from the private constructor. It repairs stored paths only after it confirms
        /// that the assembly folder resolves.
        /// </summary>
        private static void LoadModules()
        {
            var directory = GetModuleFolder();

            // If the directory doesn't exist...
            if (directory == null)
            {
                return;
            }

            if (!FileIO.FileOrDirectoryExists(ConfigurationPath))
            {
                // Assigning through the property, not the settings object, also runs the setter's
                // existence check and the save.
                ConfigurationPath = DefaultConfigurationPath;
            }

            if (!FileIO.FileOrDirectoryExists(MrtOutputDirectory))
            {
                MrtOutputDirectory = DefaultMrtOutputDirectory;
            }
        }
    }
}
