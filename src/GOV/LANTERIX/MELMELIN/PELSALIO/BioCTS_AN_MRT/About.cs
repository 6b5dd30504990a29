using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    /// <summary>
    /// The program's name, version and changelog.
    /// </summary>
    public class About : Window
    {
        /// <summary>
        /// A fixed-size owned window: it opens centred on its owner and has no taskbar button of
        /// its own.
        /// </summary>
        public About()
        {
            Title = "About";
            Width = 640;
            Height = 460;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var version = new StringBuilder();
            FileIO.ApplicationNameAndVersion(version);
            // Trim drops any whitespace or line break around the name and version that the builder
            // holds.
            var header = new TextBlock { Text = version.ToString().Trim(), FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 8) };
            var changelog = new TextBox
            {
                Text = Properties.Resources.BioCTS_AN_MRT_Changelog,
                IsReadOnly = true,
                FontFamily = new FontFamily("Consolas"),
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            // IsCancel lets Escape press the button; the Click handler closes the window even when
            // it was not shown as a dialog.
            var close = new Button { Content = "Close", IsCancel = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            close.Click += (s, e) => Close();

            var panel = new DockPanel { Margin = new Thickness(10) };
            DockPanel.SetDock(header, Dock.Top);
            DockPanel.SetDock(close, Dock.Bottom);
            // A DockPanel fills its remaining space with the last child, so the changelog must be
            // added after the docked header and button.
            panel.Children.Add(header);
            panel.Children.Add(close);
            panel.Children.Add(changelog);
            Content = panel;
        }
    }
}
