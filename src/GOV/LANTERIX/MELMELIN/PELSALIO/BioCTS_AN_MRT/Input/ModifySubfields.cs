using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Input
{
    /// <summary>
    /// Changes the number of subfields of a field and the number of information items in each:
    /// one line per subfield, giving its item count. Removed items go from the end; new ones are
    /// empty.
    /// </summary>
    public class ModifySubfields : Window
    {
        private readonly TaggedField _field;
        private readonly TextBox _counts;

        public ModifySubfields(TaggedField field)
        {
            _field = field;
            Title = "Modify Subfields: " + field.Name;
            Width = 380;
            Height = 360;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _counts = new TextBox
            {
                AcceptsReturn = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(0, 5, 0, 5),
                Text = string.Join(Environment.NewLine, field.SubFields.Select(s => s.InformationItems.Count))
            };
            var header = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = "One line per subfield, giving its number of information items. Add or remove lines to change the number of subfields."
            };
            Content = TextPrompt.Layout(this, header, _counts, Apply);
        }

        private bool Apply()
        {
            var counts = new List<int>();
            // Splitting on both '\r' and '\n' while dropping empty entries handles CRLF line ends
            // and ignores blank lines, so neither adds a subfield.
            foreach (var line in _counts.Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Every line is checked before anything changes, so one bad line leaves the field
                // untouched. Zero or negative counts are refused.
                if (!int.TryParse(line.Trim(), out var count) || count < 1)
                {
                    UI.AlertUser("Invalid Count", string.Format("\"{0}\" is not a number of information items (1 or more).", line));
                    return false;
                }
                counts.Add(count);
            }
            if (counts.Count == 0)
            {
                UI.AlertUser("No Subfields", "A field needs at least one subfield.");
                return false;
            }

            var subFields = _field.SubFields;
            // Surplus subfields go from the end. Added subfields start empty and get their items
            // from the loop below.
            if (subFields.Count > counts.Count) subFields.RemoveRange(counts.Count, subFields.Count - counts.Count);
            while (subFields.Count < counts.Count) subFields.Add(new SubField());
            for (var i = 0; i < counts.Count; i++)
            {
                var items = subFields[i].InformationItems;
                if (items.Count > counts[i]) items.RemoveRange(counts[i], items.Count - counts[i]);
                while (items.Count < counts[i]) items.Add(new InformationItem { ParentFieldNumber = _field.FieldNumber });
            }
            return true;
        }
    }
}
