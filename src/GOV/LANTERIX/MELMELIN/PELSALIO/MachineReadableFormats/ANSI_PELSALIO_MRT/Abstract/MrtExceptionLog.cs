using System.Collections.Generic;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.MachineReadableFormats.ANSI_PELSALIO_MRT.Abstract
{
    /// <summary>
    /// The errors found in a configuration file and its tables.
    /// </summary>
    public class MrtExceptionLog
    {
        public List<MrtExceptionEntry> Entries { get; } = new List<MrtExceptionEntry>();

        public int TotalMrtExceptions => Entries.Count;
    }

    /// <summary>One error: the file, the place in it (line, attribute) and what is wrong.</summary>
    public class MrtExceptionEntry
    {
        public MrtExceptionEntry(string file, string place, string message)
        {
            File = file;
            Place = place;
            Message = message;
        }

        public string File { get; }
        public string Place { get; }
        public string Message { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Place) ? $"{File}: {Message}" : $"{File} ({Place}): {Message}";
        }
    }
}
