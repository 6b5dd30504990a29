namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Properties
{
    /// <summary>
    /// The program's settings (Settings.settings). Empty paths fall back to their defaults where
    /// they are read (Controller, MainWindow).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConfigurationPath
        {
            get { return (string)this["ConfigurationPath"]; }
            set { this["ConfigurationPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string MrtOutputPath
        {
            get { return (string)this["MrtOutputPath"]; }
            set { this["MrtOutputPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OutputPath
        {
            get { return (string)this["OutputPath"]; }
            set { this["OutputPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserDefinedOverrideFilePath
        {
            get { return (string)this["UserDefinedOverrideFilePath"]; }
            set { this["UserDefinedOverrideFilePath"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MrtErrorLog")]
        public string MrtErrorFileName
        {
            get { return (string)this["MrtErrorFileName"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MrtSummary")]
        public string MrtSummaryFileName
        {
            get { return (string)this["MrtSummaryFileName"]; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CollectEnhancedStatistics
        {
            get { return (bool)this["CollectEnhancedStatistics"]; }
            set { this["CollectEnhancedStatistics"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ErrorsOnly
        {
            get { return (bool)this["ErrorsOnly"]; }
            set { this["ErrorsOnly"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RunLevel2Tests
        {
            get { return (bool)this["RunLevel2Tests"]; }
            set { this["RunLevel2Tests"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisplayFolderAfterTest
        {
            get { return (bool)this["DisplayFolderAfterTest"]; }
            set { this["DisplayFolderAfterTest"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisplayFolderMinimized
        {
            get { return (bool)this["DisplayFolderMinimized"]; }
            set { this["DisplayFolderMinimized"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReportMrtSummaries
        {
            get { return (bool)this["ReportMrtSummaries"]; }
            set { this["ReportMrtSummaries"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TextOutput
        {
            get { return (bool)this["TextOutput"]; }
            set { this["TextOutput"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool XmlOutput
        {
            get { return (bool)this["XmlOutput"]; }
            set { this["XmlOutput"] = value; }
        }
    }
}
