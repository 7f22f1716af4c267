/*
 * Page holding optional settings, whose checkboxes StartupControl reads when writing the config.
 */
using System.Windows.Controls;

namespace MileDor.Bot.Utils.FirstStart.SubPages
{
    public partial class OptionalSettings : Page
    {
        public OptionalSettings()
        {
            this.InitializeComponent();
        }
    }
}
