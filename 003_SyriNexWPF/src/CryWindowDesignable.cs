/*
 * The library's Window base, for windows that are laid out in XAML: it starts in the library's
 * dark look (the background of CryButton, white text), which the derived window's XAML may set
 * otherwise.
 */
using System.Windows;
using System.Windows.Media;

namespace SyriNex.WPF
{
    public class CryWindowDesignable : Window
    {
        public CryWindowDesignable()
        {
            Background = new SolidColorBrush(Color.FromArgb(0xFF, 45, 45, 45));
            Foreground = Brushes.White;
        }
    }
}
