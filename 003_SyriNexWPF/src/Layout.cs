/*
 * Builds the shared text style used for message text in the WPF user interface, handing out new,
 * preconfigured TextBlock controls on request.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SyriNex.WPF;

namespace SyriNex.WPF
{
    internal static class Layout
    {
        /// <summary>
        /// Each call returns a fresh instance, because a WPF element can have only one parent at a
        /// time.
        /// </summary>
        internal static TextBlock GetTextblock()
        {
            var textBlockMessage = new TextBlock
            {
                TextAlignment = TextAlignment.Left,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Foreground = Brushes.White,
                FontSize = 18.0,
                Margin = new Thickness(2, 0, 2, 0)
            };
            return textBlockMessage;
        }
    }
}
