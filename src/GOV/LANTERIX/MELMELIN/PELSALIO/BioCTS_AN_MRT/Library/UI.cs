/*
 * Shows WPF message boxes in three forms: information, warning and a Yes/No question whose answer
 * is returned. It also switches an element's IsEnabled and sets its Opacity from that flag. The
 * three fixed RGB colours are shared status colours that callers paint label backgrounds and
 * result dots with. DimElement only reads IsEnabled, so it shows the new state only when called
 * after EnableElement or DisableElement.
 */
using System.Windows;
using System.Windows.Media;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library
{
    /// <summary>
    /// Message boxes, enabling and dimming of elements, and the program's status colours.
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// Get-only with an initializer, so every caller reads the same colour values for the whole
        /// run.
        /// </summary>
        public static Color FailingColor { get; } = Color.FromRgb(0xB2, 0x22, 0x22);
        public static Color PassingColorLight { get; } = Color.FromRgb(0x3C, 0xB3, 0x71);
        public static Color ProcessingColorLight { get; } = Color.FromRgb(0x46, 0x82, 0xB4);

        public static void AlertUser(string title, string msg)
        {
            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void WarnUser(string title, string msg)
        {
            MessageBox.Show(msg, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static MessageBoxResult QueryUser(string title, string msg)
        {
            // Only Yes or No can come back, so callers compare the result against
            // MessageBoxResult.Yes.
            return MessageBox.Show(msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static void EnableElement(UIElement element)
        {
            element.IsEnabled = true;
        }

        public static void DisableElement(UIElement element)
        {
            element.IsEnabled = false;
        }

        /// <summary>
        /// A disabled element is drawn half transparent; an enabled one opaque.
        /// </summary>
        public static void DimElement(UIElement element)
        {
            element.Opacity = element.IsEnabled ? 1.0 : 0.5;
        }
    }
}
