/*
 * Collects the bot's connection settings, either a prebuilt profile needing only a channel name or
 * a custom one with IP, port, bot name, OAuth token and channel, plus the two now-playing options.
 * StartupControl reads these controls directly when Finish is clicked. TestButton runs Test to
 * check the same inputs with a live connection attempt.
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using SyriNex.WPF;
using MileDor.Bot.Utils.Info;

namespace MileDor.Bot.Utils.FirstStart.SubPages
{
    public partial class BasicSettings : Page
    {
        /// <summary>
        /// The Profil style hides the osu options and the Config style hides the connection fields;
        /// Standard shows both.
        /// </summary>
        internal BasicSettings(StartupControlStyles xStyle = StartupControlStyles.Standard)
        {
            this.InitializeComponent();
            this.TestButton.BackgroundFunc = this.Test;
            switch (xStyle)
            {
                case StartupControlStyles.Profil:
                    OsuGrid.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case StartupControlStyles.Config:
                    ProfilGrid.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Checking one now-playing box clears the other, so at most one mode is on. Both may still
        /// be off, which makes the wizard skip the osu page.
        /// </summary>
        private void NpMSNCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            if (this.NpMSNCheckbox.CheckStatus == CheckState.Checked)
                NpCheckbox.CheckStatus = CheckState.Unchecked;
        }

        private void NpCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            if (this.NpCheckbox.CheckStatus == CheckState.Checked)
                this.NpMSNCheckbox.CheckStatus = CheckState.Unchecked;
        }

        /// <summary>
        /// Opens the link through the shell and marks the event handled so the hosting frame does
        /// not navigate to it itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessStartInfo xInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
            xInfo.UseShellExecute = true;
            Process.Start(xInfo);
            e.Handled = true;
        }

        /// <summary>
        /// Prebuild and Custom act as a pair: clicking one clears the other and shows only its own
        /// input grid.
        /// </summary>
        private void CustomCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            this.PrebuildCheckbox.CheckStatusSilent = CheckState.Unchecked;
            PrebuildGrid.Visibility = System.Windows.Visibility.Collapsed;
            CustomGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void PrebuildCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            this.CustomCheckbox.CheckStatusSilent = CheckState.Unchecked;
            CustomGrid.Visibility = System.Windows.Visibility.Collapsed;
            PrebuildGrid.Visibility = System.Windows.Visibility.Visible;
        }

        private void TestButton_StatusButtonClicked(object sender, EventArgs e)
        {
            this.TestButton.RunTask();
        }

        /// <summary>
        /// Returns 1 when the profile connects. It returns 0 when a field is empty, the port is not
        /// a number or the connection fails, and -1 after logging an exception. It applies the same
        /// checks and normalisation as StartupControl._CreateProfil but writes nothing. Textbox
        /// values are read through Dispatcher.Invoke so the method can run off the UI thread.
        /// </summary>
        public int Test()
        {
            try
            {
                Profil xProfil;
                if (PrebuildCheckbox.CheckStatus == CheckState.Checked)
                {
                    string sChannelName = "";
                    if (this.PrebuildChannelTextbox.Dispatcher.Invoke(() => string.IsNullOrEmpty(sChannelName = this.PrebuildChannelTextbox.Text)))
                    {
                        return 0;
                    }
                    xProfil = new Profil()
                    {
                        sProfilName = "default",
                        sIP = "irc.twitch.tv",
                        iPort = 6667,
                        sBotName = "demo_chat_account",
                        sOAuth = "oauth:<TWITCH_OAUTH_TOKEN>",
                        sChannelName = sChannelName
                    };
                }
                else
                {
                    string sChannelName = null;
                    string sBotName = null;
                    string sIP = null;
                    string sOAuth = null;
                    string sPort = null;
                    // All five fields are read in one dispatcher call. The || chain stops at the
                    // first empty field, leaving later locals null, but that case returns before
                    // they are used.
                    if (this.Dispatcher.Invoke(() =>
                    {
                        if (string.IsNullOrEmpty(sChannelName = ChannelTextbox.Text) ||
                            string.IsNullOrEmpty(sBotName = BotnameTextbox.Text) ||
                            string.IsNullOrEmpty(sIP = IPTextbox.Text) ||
                            string.IsNullOrEmpty(sOAuth = OAuthTextbox.Text) ||
                            string.IsNullOrEmpty(sPort = PortTextbox.Text))
                        {
                            return true;
                        }
                        return false;
                    }))
                    {
                        return 0;
                    }

                    xProfil = new Profil()
                    {
                        sChannelName = sChannelName.Trim().ToLower(),
                        sBotName = sBotName.Trim().ToLower(),
                        sIP = sIP.Trim(),
                        sOAuth = sOAuth.Trim().StartsWith("oauth:") ? sOAuth.Trim() : "oauth:" + sOAuth.Trim()
                    };
                    if (!int.TryParse(sPort.Trim(), out xProfil.iPort))
                    {
                        return 0;
                    }
                }

                if (IrcClient.TryConnection(xProfil))
                {
                    return 1;
                }
                return 0;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                return -1;
            }
        }
    }
}
