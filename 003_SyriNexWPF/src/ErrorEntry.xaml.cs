using System.Windows.Controls;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for ErrorEntry.xaml
    /// </summary>
    public partial class ErrorEntry : UserControl
    {
        // ===== Constructor =====
        public ErrorEntry()
        {
            InitializeComponent();
        }
    }
}
