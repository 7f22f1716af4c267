/*
 * Tells the user, while the bot loads, that its branch has a newer version: shows that version and
 * the changelog, and either starts the updater or lets the bot go on with the old version.
 */
using System;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MileDor.Pages;
using static MileDor.Bot.Utils.EventHandler;

namespace MileDor.Update
{
    /// <summary>
    /// Interaction logic for UpdateControl.xaml
    /// </summary>
    public partial class UpdateControl : UserControl
    {
        internal event EmptyEvent IgnoreUpdateEvent;

        public UpdateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks for the version of the bot's branch; true and that version when it is newer than the running one.
        /// </summary>
        internal static (bool, string) CheckForBotUpdate()
        {
            try
            {
                using WebClient xWebClient = new WebClient();
                string sVersion = xWebClient.DownloadString
                (
                    Globals.m_xBotInfo.GetBranch() switch
                    {
                        EUpdaterBranch.BETA => new Uri("https://drive.google.com/uc?export=download&id=BETA_VERSION_FILE_ID"),
                        EUpdaterBranch.ALPHA => new Uri("https://drive.google.com/uc?export=download&id=ALPHA_VERSION_FILE_ID"),
                        EUpdaterBranch.CUTTING_EDGE => new Uri("https://drive.google.com/uc?export=download&id=CUTTING_EDGE_VERSION_FILE_ID"),
                        _ => new Uri("https://drive.google.com/uc?export=download&id=STABLE_VERSION_FILE_ID")
                    }
                ).Trim();

                return (Globals.m_xBotInfo.IsVersionGreater(new Version(sVersion)), sVersion);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                return (false, "");
            }
        }

        internal void SetNewVersionText(string sVersion)
        {
            Dispatcher.Invoke(() =>
            {
                NewVersionTextBlock.Text = $"Version {sVersion} is available, you are using {Globals.m_xBotInfo.GetVersion()} [{Globals.m_xBotInfo.GetBranch()}].";
            });
        }

        internal void FillChangelog()
        {
            Dispatcher.Invoke(() =>
            {
                ChangelogHost.Content = new Info();
            });
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SettingsPage.StartUpdate();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                SyriNex.CryMessagebox.Create("Could not start the updater, please start Updater.exe yourself.");
            }
        }

        private void IgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            IgnoreUpdateEvent?.Invoke();
        }
    }
}
