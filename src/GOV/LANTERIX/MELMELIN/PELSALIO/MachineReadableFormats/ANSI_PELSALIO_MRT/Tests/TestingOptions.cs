using System.Collections.Generic;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.Enumerations;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Tests
{
    /// <summary>
    /// The requirement levels that run; a new instance runs LEVEL1 only.
    /// </summary>
    public class TestingOptions
    {
        private readonly HashSet<eLevel> _levels = new HashSet<eLevel> { eLevel.LEVEL1 };

        public void ExcludeTestLevel(eLevel level) => _levels.Remove(level);

        public void IncludeTestLevel(eLevel level) => _levels.Add(level);

        public bool Includes(eLevel level) => _levels.Contains(level);
    }
}
