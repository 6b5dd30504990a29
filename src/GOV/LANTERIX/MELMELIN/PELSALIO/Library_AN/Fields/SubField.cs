using System.Collections.Generic;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields
{
    /// <summary>
    /// One subfield (repeat) of a field: its information items.
    /// </summary>
    public class SubField
    {
        public List<InformationItem> InformationItems { get; set; } = new List<InformationItem>();
    }
}
