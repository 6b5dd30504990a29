/*
 * Runs the base startup, then shows the splash window as a modal dialog with the command-line
 * arguments.
 */
using System.Windows;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new Splash(e.Args).ShowDialog();
        }
    }
}
