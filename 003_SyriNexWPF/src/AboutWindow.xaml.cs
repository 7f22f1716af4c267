/*
 * Code-behind for the about window; it only loads the window's markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
