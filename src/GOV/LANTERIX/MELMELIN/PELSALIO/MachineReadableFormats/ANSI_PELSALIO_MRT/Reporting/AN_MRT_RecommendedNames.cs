using System.Reflection;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Reporting
{
    /// <summary>
    /// Names of the folders the MRT reports go into.
    /// </summary>
    public class AN_MRT_RecommendedNames
    {
        /// <summary>The folder, under the MRT output folder, for configuration error and summary reports.</summary>
        public string ConfigurationOutputDirectoryName(Assembly assembly)
        {
            return assembly.GetName().Name + " Configuration Reports";
        }
    }
}
