/*
 * Runs a first-start wizard inside a frame. The constructor builds the list of setting pages from
 * the chosen style, and the Back and Next buttons move between those pages. On Finish, the
 * Standard style writes a connection profile and then a config. The Profil style has only the
 * basic page and writes only the profile. The Config style shows all three pages and writes only
 * the config. The Finish handlers read controls straight from the page instances by index, so they
 * depend on the order the constructor adds them. Closing is raised only after every write the
 * style needs has succeeded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MileDor.Bot.Utils.FirstStart.SubPages;
using MileDor.Bot.Utils.Config;
using MileDor.Bot.Utils.Info;
using System.Drawing.Text;

namespace MileDor.Bot.Utils.FirstStart
{
    public partial class StartupControl : UserControl
    {
        /// <summary>
        /// Raised by the Finish handlers only after their writes succeed; no handler raises it when
        /// validation or the connection test fails.
        /// </summary>
        internal event EventHandler.EmptyEvent Closing;
        /// <summary>
        /// Wizard pages in display order. Index 0 is always BasicSettings; in the Standard and
        /// Config styles, index 1 is OsuSettings and index 2 is OptionalSettings. The casts and the
        /// skip logic rely on this order, and the page Name identifies the current page.
        /// </summary>
        private List<Page> lxInteractionPages = new List<Page>();

        /// <summary>
        /// Each style hooks FinishButton to exactly one handler, so the style fixes what Finish
        /// writes.
        /// </summary>
        internal StartupControl(StartupControlStyles xStyle)
        {
            try
            {
                this.InitializeComponent();
                switch (xStyle)
                {
                    case StartupControlStyles.Standard:
                        lxInteractionPages.Add(new BasicSettings(StartupControlStyles.Standard) { Name = "basic" });
                        lxInteractionPages.Add(new OsuSettings() { Name = "osu" });
                        lxInteractionPages.Add(new OptionalSettings() { Name = "optional" });
                        this.FinishButton.ButtonClicked += this.FinishButtonStandard_ButtonClicked;
                        break;
                    case StartupControlStyles.Profil:
                        lxInteractionPages.Add(new BasicSettings(StartupControlStyles.Profil) { Name = "basic" });
                        NextButton.Visibility = System.Windows.Visibility.Collapsed;
                        BackButton.Visibility = System.Windows.Visibility.Collapsed;
                        this.FinishButton.ButtonClicked += this.FinishButtonProfil_ButtonClicked;
                        break;
                    case StartupControlStyles.Config:
                        lxInteractionPages.Add(new BasicSettings(StartupControlStyles.Config) { Name = "basic" });
                        lxInteractionPages.Add(new OsuSettings() { Name = "osu" });
                        lxInteractionPages.Add(new OptionalSettings() { Name = "optional" });
                        this.FinishButton.ButtonClicked += this.FinishButtonConfig_ButtonClicked;
                        break;
                }

                // Showing the first page goes through InteractionFrame_Navigating, which sets
                // which buttons are visible.
                InteractionFrame.Content = lxInteractionPages.First();
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                SyriNex.CryMessagebox.Create("Something went wrong please restart the bot!");
            }
        }

        /// <summary>
        /// Builds a ConfigV2 from all three pages and overwrites configs.cfg. It returns false only
        /// when a now-playing mode is on and the songs folder does not exist. In that case
        /// FinishButton is re-enabled so the user can fix the path and retry.
        /// </summary>
        private bool _CreateConfig()
        {
            BasicSettings xBasicSettings = (BasicSettings)this.lxInteractionPages[0];
            OsuSettings xOsuSettings = (OsuSettings)this.lxInteractionPages[1];
            OptionalSettings xOptionalSettings = (OptionalSettings)this.lxInteractionPages[2];
            ConfigV2 xConfig = new ConfigV2();

            xConfig.m_bNpMSN = xBasicSettings.NpMSNCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
            xConfig.m_bNp = xBasicSettings.NpCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
            // The osu fields are read only when either now-playing mode is on; otherwise they keep
            // the values new ConfigV2() gives them, and the folder is not checked.
            if (xConfig.m_bNpMSN || xConfig.m_bNp)
            {
                if (Directory.Exists(xOsuSettings.OsuDirectoryTextBox.Text))
                {
                    // A path without a trailing separator gets one appended before it is stored;
                    // for example, an existing folder C:\osu\Songs is saved as C:\osu\Songs//.
                    if (!(xOsuSettings.OsuDirectoryTextBox.Text.EndsWith("//") || xOsuSettings.OsuDirectoryTextBox.Text.EndsWith(@"\")))
                    {
                        xOsuSettings.OsuDirectoryTextBox.Text += "//";
                    }
                    xConfig.m_sOsuSongsFolderPath = xOsuSettings.OsuDirectoryTextBox.Text;
                }
                else
                {
                    SyriNex.CryMessagebox.Create("The osu songs folder path does not exist, please correct it or deactivate !np!");
                    this.FinishButton.IsEnabled = true;
                    return false;
                }
                xConfig.m_bNpAutoPost = xOsuSettings.NpAutopostCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bNewOsuWebsite = xOsuSettings.NewOsuWebsiteCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bPostCS = xOsuSettings.NpCSCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bPostOD = xOsuSettings.NpODCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bPostHP = xOsuSettings.NpHPCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bPostAR = xOsuSettings.NpARCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bShowCS = xOsuSettings.CSCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bShowOD = xOsuSettings.ODCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bShowHP = xOsuSettings.HPCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                xConfig.m_bShowAR = xOsuSettings.ARCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;
            }

            // The checkbox states whether acceleration is on, but the stored flag states whether
            // it is disabled, hence the inverted test.
            xConfig.m_bDisableHardwareAcceleration = xOptionalSettings.HardwareAccelerationCheckbox.CheckStatus != SyriNex.WPF.CheckState.Checked;
            xConfig.m_bQuote = xOptionalSettings.QuoteCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked;

            // Writes three lines: the branch in square brackets, the format marker Ver.2, and the
            // whole config as a single JSON line.
            File.WriteAllLines(Globals.m_sBotPath + "configs.cfg", new string[] { $"[{Globals.m_xBotInfo.GetBranch()}]", "Ver.2", Newtonsoft.Json.JsonConvert.SerializeObject(xConfig) });
            return true;
        }

        /// <summary>
        /// Builds a profile from the basic page, tests it with IrcClient.TryConnection, and only
        /// then writes profiles\default.prf. On any failure it shows a message, re-enables
        /// FinishButton and returns false without writing.
        /// </summary>
        private bool _CreateProfil()
        {
            BasicSettings xBasicSettings = (BasicSettings)this.lxInteractionPages[0];
            Profil xProfil;
            // A prebuilt profile needs only a channel name; the server, port, bot account and
            // token are fixed.
            if (xBasicSettings.PrebuildCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked)
            {
                if (string.IsNullOrEmpty(xBasicSettings.PrebuildChannelTextbox.Text))
                {
                    SyriNex.CryMessagebox.Create("Fill the channelname please.");
                    this.FinishButton.IsEnabled = true;
                    return false;
                }
                xProfil = new Profil()
                {
                    sProfilName = "default",
                    sIP = "irc.twitch.tv",
                    iPort = 6667,
                    sBotName = "demo_chat_account",
                    sOAuth = "oauth:<TWITCH_OAUTH_TOKEN>",
                    sChannelName = xBasicSettings.PrebuildChannelTextbox.Text
                };
            }
            else
            {
                if (string.IsNullOrEmpty(xBasicSettings.ChannelTextbox.Text) ||
                    string.IsNullOrEmpty(xBasicSettings.BotnameTextbox.Text) ||
                    string.IsNullOrEmpty(xBasicSettings.IPTextbox.Text) ||
                    string.IsNullOrEmpty(xBasicSettings.OAuthTextbox.Text) ||
                    string.IsNullOrEmpty(xBasicSettings.PortTextbox.Text)
                    )
                {
                    SyriNex.CryMessagebox.Create("Fill all properties properly please.");
                    this.FinishButton.IsEnabled = true;
                    return false;
                }
                // Channel and bot names are trimmed and lower-cased. A token without the oauth:
                // prefix gets one, so " abc123 " becomes oauth:abc123.
                xProfil = new Profil()
                {
                    sChannelName = xBasicSettings.ChannelTextbox.Text.Trim().ToLower(),
                    sBotName = xBasicSettings.BotnameTextbox.Text.Trim().ToLower(),
                    sIP = xBasicSettings.IPTextbox.Text.Trim(),
                    sOAuth = xBasicSettings.OAuthTextbox.Text.Trim().StartsWith("oauth:") ? xBasicSettings.OAuthTextbox.Text.Trim() : "oauth:" + xBasicSettings.OAuthTextbox.Text.Trim()
                };
                // The port is parsed after trimming, so " 6667 " passes and "6667a" is rejected.
                if (!int.TryParse(xBasicSettings.PortTextbox.Text.Trim(), out xProfil.iPort))
                {
                    SyriNex.CryMessagebox.Create("The port textbox should only contain the port value and nothing else!");
                    this.FinishButton.IsEnabled = true;
                    return false;
                }
            }

            if (IrcClient.TryConnection(xProfil))
            {
                if (!Directory.Exists(Globals.m_sBotPath + @"profils\default.prf"))
                {
                    Directory.CreateDirectory(Globals.m_sBotPath + "profiles");
                }
                // Each value goes on its own line with a leading semicolon. A prebuilt profile
                // stores only the channel; a custom one stores IP, port, bot name, token and
                // channel, in that order.
                if (xBasicSettings.PrebuildCheckbox.CheckStatus == SyriNex.WPF.CheckState.Checked)
                {
                    File.WriteAllLines(Globals.m_sBotPath + @"profiles\default.prf", new string[] { ";" + xProfil.sChannelName });
                }
                else
                    File.WriteAllLines(Globals.m_sBotPath + @"profiles\default.prf", new string[] { ";" + xProfil.sIP, ";" + xProfil.iPort, ";" + xProfil.sBotName.ToLower(), ";" + xProfil.sOAuth, ";" + xProfil.sChannelName.ToLower() });
            }
            else
            {
                SyriNex.CryMessagebox.Create("The connection properties are not valid! Try changing them till the test button accepts it!");
                this.FinishButton.IsEnabled = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the current page by name and steps back one page; the index-0 guard keeps i - 1 in
        /// range. If the previous page is osu and both now-playing boxes are unchecked, the osu
        /// page is skipped, going from optional (index 2) straight to basic (index 0).
        /// </summary>
        private void BackButton_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            try
            {
                if (InteractionFrame.Content != lxInteractionPages[0])
                    for (int i = 0; i < lxInteractionPages.Count(); i++)
                    {
                        if (lxInteractionPages[i].Name == ((Page)InteractionFrame.Content).Name)
                        {
                            if ((lxInteractionPages[i - 1].Name == "osu") &&
                                ((BasicSettings)lxInteractionPages[0]).NpCheckbox.CheckStatus == SyriNex.WPF.CheckState.Unchecked &&
                                ((BasicSettings)lxInteractionPages[0]).NpMSNCheckbox.CheckStatus == SyriNex.WPF.CheckState.Unchecked)
                            {
                                InteractionFrame.Content = lxInteractionPages[i - 2];
                                break;
                            }
                            InteractionFrame.Content = lxInteractionPages[i - 1];
                            break;
                        }
                    }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                SyriNex.CryMessagebox.Create("Something went wrong please restart the bot!");
            }
        }

        /// <summary>
        /// Mirrors the Back handler. The last-page guard keeps i + 1 in range, and with both
        /// now-playing boxes unchecked, Next goes from basic (index 0) to optional (index 2).
        /// </summary>
        private void NextButton_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            try
            {
                if (InteractionFrame.Content != lxInteractionPages.Last())
                    for (int i = 0; i < lxInteractionPages.Count(); i++)
                    {
                        if (lxInteractionPages[i].Name == ((Page)InteractionFrame.Content).Name)
                        {
                            if ((lxInteractionPages[i + 1].Name == "osu") &&
                                ((BasicSettings)lxInteractionPages[0]).NpCheckbox.CheckStatus == SyriNex.WPF.CheckState.Unchecked &&
                                ((BasicSettings)lxInteractionPages[0]).NpMSNCheckbox.CheckStatus == SyriNex.WPF.CheckState.Unchecked)
                            {
                                InteractionFrame.Content = lxInteractionPages[i + 2];
                                break;
                            }
                            InteractionFrame.Content = lxInteractionPages[i + 1];
                            break;
                        }
                    }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                SyriNex.CryMessagebox.Create("Something went wrong please restart the bot!");
            }
        }

        /// <summary>
        /// FinishButton is disabled first so a second click cannot start another write during the
        /// connection test; each failure path re-enables it. The profile is written before the
        /// config, so a config failure leaves the new profile on disk.
        /// </summary>
        private void FinishButtonStandard_ButtonClicked(object sender, EventArgs e)
        {
            try
            {
                this.FinishButton.IsEnabled = false;
                if (!_CreateProfil())
                {
                    return;
                }
                if (!_CreateConfig())
                {
                    return;
                }

                this.Closing();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                SyriNex.CryMessagebox.Create("Something went wrong please restart the bot!");
            }
        }

        /// <summary>
        /// This style holds only the basic page, while _CreateConfig needs pages 1 and 2.
        /// </summary>
        private void FinishButtonProfil_ButtonClicked(object sender, EventArgs e)
        {
            if (!_CreateProfil())
            {
                return;
            }
            this.Closing();
        }

        private void FinishButtonConfig_ButtonClicked(object sender, EventArgs e)
        {
            if (!_CreateConfig())
            {
                return;
            }
            this.Closing();
        }

        /// <summary>
        /// Runs before each frame navigation and sets the buttons from the target page: Back is
        /// hidden on the first page, and on the last page Finish replaces Next.
        /// </summary>
        private void InteractionFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            try
            {
                if (e.Content != lxInteractionPages.First())
                {
                    BackButton.Visibility = System.Windows.Visibility.Visible;
                }
                else
                    BackButton.Visibility = System.Windows.Visibility.Collapsed;
                if (e.Content == lxInteractionPages.Last())
                {
                    FinishButton.Visibility = System.Windows.Visibility.Visible;
                    NextButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    NextButton.Visibility = System.Windows.Visibility.Visible;
                    FinishButton.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The frame's own journal back navigation is cancelled, so pages change only
                // through the Back and Next handlers, which apply the osu skip rule.
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back && e.Cancel == false)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                SyriNex.CryMessagebox.Create("Something went wrong please restart the bot!");
            }
        }
    }
}
