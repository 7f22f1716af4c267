using System.Windows.Controls;
namespace MileDor.Pages
{
    /// <summary>
    /// Interaction logic for Commands.xaml
    /// </summary>
    public partial class Commands : Page
    {
        public Commands()
        {
            this.InitializeComponent();
        }
    }
}
