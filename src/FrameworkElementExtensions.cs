/*
 * Short setters for IsEnabled and Visibility, so callers can write button.Disable() or
 * panel.Visible().
 */
using System.Windows;

namespace CalmeRel
{
    /// <summary>
    /// Short forms for enabling and showing elements.
    /// </summary>
    public static class FrameworkElementExtensions
    {
        public static void Disable(this FrameworkElement element) => element.IsEnabled = false;

        public static void Enable(this FrameworkElement element) => element.IsEnabled = true;

        public static void Visible(this FrameworkElement element) => element.Visibility = Visibility.Visible;

        /// <summary>
        /// Hidden keeps the element's layout space; none of these set Collapsed.
        /// </summary>
        public static void Hidden(this FrameworkElement element) => element.Visibility = Visibility.Hidden;
    }
}
