/*
 * Displays one Profil as read-only text: profile, bot and channel names, plus the channel ID and
 * view count once user data is present.
 */
using System.Windows.Controls;
using MileDor.Bot.Utils;
using MileDor.Bot.Utils.Info;

namespace MileDor.Pages
{
    /// <summary>
    /// Interaction logic for ConnectionInfo.xaml
    /// </summary>
    internal partial class ConnectionInfo : Page
    {
        internal ConnectionInfo(Profil xProfil)
        {
            InitializeComponent();
            ProfilNameTextBlock.Text = xProfil.sProfilName;
            BotNameTextBlock.Text = xProfil.sBotName;
            ChannelNameTextBlock.Text = xProfil.sChannelName;
            // When xUserData is null, the ID and view-count blocks keep whatever the XAML sets.
            if (xProfil.xUserData != null)
            {
                ChannelIDTextBlock.Text = xProfil.xUserData.ID.ToString();
                ChannelViewCountTextBlock.Text = xProfil.xUserData.iViewCount.ToString();
            }
        }
    }
}
