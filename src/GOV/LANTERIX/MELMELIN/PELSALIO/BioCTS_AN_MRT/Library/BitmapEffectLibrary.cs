using System.Windows.Media;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library
{
    /// <summary>
    /// Brushes that show a state.
    /// </summary>
    public static class BitmapEffectLibrary
    {
        /// <summary>
        /// Green text for a configuration that loaded without errors, red otherwise.
        /// </summary>
        public static Brush GetConfigStatusForeground(bool valid)
        {
            return valid ? Brushes.DarkGreen : new SolidColorBrush(UI.FailingColor);
        }
    }
}
