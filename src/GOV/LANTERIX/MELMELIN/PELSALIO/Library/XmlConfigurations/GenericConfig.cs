using System.Collections.Generic;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library.XmlConfigurations
{
    /// <summary>
    /// One configuration as the configuration file gives it: its settings.
    /// </summary>
    public class GenericConfig
    {
        public GenericConfig()
        {
            Settings = new GenericConfigSettings();
        }

        public GenericConfigSettings Settings { get; set; }
    }

    /// <summary>
    /// The name of a configuration and the full paths of the table files it combines.
    /// </summary>
    public class GenericConfigSettings
    {
        public string Name { get; set; }
        public List<string> TableFiles { get; set; } = new List<string>();
    }
}
