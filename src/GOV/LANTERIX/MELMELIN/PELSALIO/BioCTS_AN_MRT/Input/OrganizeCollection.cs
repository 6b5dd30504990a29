using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT.Input
{
    /// <summary>
    /// Reorders a record's fields, or a transaction's records, with Up and Down. OK writes the
    /// new order into the same list.
    /// </summary>
    public class OrganizeCollection : Window
    {
        /// <summary>
        /// Non-generic so that both constructors can pass their lists. On OK this same list is
        /// rewritten in place, so every holder of it sees the new order.
        /// </summary>
        private readonly IList _target;
        private readonly ListBox _list = new ListBox { Margin = new Thickness(0, 5, 5, 5) };

        public OrganizeCollection(TraditionalRecord record)
            : this("Organize Fields", record.Fields, o => ((TaggedField)o).Name)
        {
        }

        public OrganizeCollection(List<TraditionalRecord> records)
            : this("Organize Records", records, o => "Type-" + ((TraditionalRecord)o).RecordType)
        {
        }

        private OrganizeCollection(string title, IList target, Func<object, string> text)
        {
            _target = target;
            Title = title;
            Width = 350;
            Height = 450;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            foreach (var o in target)
            {
                // Tag holds the object itself. Apply reads the order back from the tags, so two
                // entries may show the same text.
                _list.Items.Add(new ListBoxItem { Content = text(o), Tag = o });
            }

            var up = new Button { Content = "Up", Width = 70, Margin = new Thickness(0, 5, 0, 5) };
            up.Click += (s, e) => Move(-1);
            var down = new Button { Content = "Down", Width = 70 };
            down.Click += (s, e) => Move(1);
            var moves = new StackPanel();
            moves.Children.Add(up);
            moves.Children.Add(down);

            var body = new DockPanel();
            DockPanel.SetDock(moves, Dock.Right);
            body.Children.Add(moves);
            body.Children.Add(_list);
            Content = TextPrompt.Layout(this, new TextBlock { Text = "Select an entry and move it." }, body, Apply);
        }

        /// <summary>True when OK changed the order.</summary>
        public bool Modified { get; private set; }

        private void Move(int step)
        {
            var from = _list.SelectedIndex;
            var to = from + step;
            // Ignored when nothing is selected (-1) or when the move would pass either end.
            if (from < 0 || to < 0 || to >= _list.Items.Count) return;
            var item = _list.Items[from];
            _list.Items.RemoveAt(from);
            _list.Items.Insert(to, item);
            // Reselecting the moved entry lets repeated Up or Down keep moving it.
            _list.SelectedIndex = to;
        }

        private bool Apply()
        {
            var order = _list.Items.Cast<ListBoxItem>().Select(i => i.Tag).ToList();
            // Compared item by item with Equals. An unchanged order leaves the target untouched
            // and Modified false.
            Modified = !order.SequenceEqual(_target.Cast<object>());
            if (Modified)
            {
                // The order list holds the same objects, so clearing first loses none of them.
                _target.Clear();
                foreach (var o in order) _target.Add(o);
            }
            return true;
        }
    }
}
