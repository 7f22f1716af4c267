/*
 * The main window: hosts the program's pages in one frame and switches between them with the side
 * menu. Main, the settings and the link permissions live as long as the window; the other pages
 * are made when they are first opened, since they need the loaded config or the network. The
 * connection page shows the profile the bot last reported, with its channel's Twitch data.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using MileDor.Bot.Twitch;
using MileDor.Bot.Utils.Info;
using MileDor.MediaPlayer;
using MileDor.Pages;
using SyriNex.WPF.UserInfo;

namespace MileDor
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Window
    {
        /// <summary>
        /// The log page the rest of the program writes into. App routes the Log events of the bot,
        /// the REST client, the database handler and osu! MSN to its Log, and the settings page is
        /// handed the same Log in the constructor.
        /// </summary>
        internal Main m_xMainPage;
        /// <summary>
        /// Lives as long as the window. App selects the update branch on it and subscribes the
        /// bot's cooldown update to it, and its media player events drive AddMediaplayer and
        /// MediaPlayerStateChanged.
        /// </summary>
        internal SettingsPage m_xSettingsPage;
        /// <summary>
        /// Null until the player is first turned on or its source changes. AddMediaplayer replaces
        /// it with a new instance each time, so no other reference to it should be kept.
        /// </summary>
        internal MediaPlayerUI m_xMediaPlayer;
        /// <summary>
        /// App fills it with FillPermits once the config is loaded; AddLinkPermissionEntry adds
        /// users to it later.
        /// </summary>
        internal LinkPermissionPage m_xLinkPermissionPage;

        /// <summary>
        /// The pages below are made on their first click in Menu_MenuItemClicked and kept
        /// afterwards. The connection page is the exception: ConnectionStateChanged rebuilds it,
        /// and it stays null until the bot reports a state.
        /// </summary>
        private Commands m_xCommandsPage;
        private Info m_xInfoPage;
        private Extras m_xExtrasPage;
        private ConnectionInfo m_xConnectionInfoPage;
        private TwitchDashboard m_xTwitchDashboard;

        /// <summary>
        /// One constant serves as the menu entry's text, the switch case and the GetItemByName
        /// lookup, so all three stay equal.
        /// </summary>
        private const string m_sMediaPlayerEntry = "Media Player";

        public MainPage()
        {
            // Errors are logged, recorded and rethrown, so App's start reaches its own catch,
            // shows the message box and shuts down.
            try
            {
                InitializeComponent();

                m_xMainPage = new Main();
                m_xSettingsPage = new SettingsPage();
                m_xLinkPermissionPage = new LinkPermissionPage();

                m_xSettingsPage._m_xLog = m_xMainPage.Log;
                m_xSettingsPage.eMediaPlayerStateChanged += MediaPlayerStateChanged;
                m_xSettingsPage.eMediaPlayerSourceChanged += AddMediaplayer;

                // Menu_MenuItemClicked switches on these exact texts, so renaming an entry needs
                // the same change to its case label.
                foreach (string sEntry in new[] { "Main", "Commands", "Info", "Settings", "Extras", "Connection Info", "Link Permissions", "Statistics", "Twitch Dashboard" })
                {
                    Menu.AddEntryTop(sEntry, (ImageSource)null);
                }
                // Added collapsed; MediaPlayerStateChanged makes it visible once a player exists.
                Menu.AddEntryTop(m_sMediaPlayerEntry, (ImageSource)null, Visibility.Collapsed);
                Menu.MenuItemClicked += Menu_MenuItemClicked;

                PageFrame.Content = m_xMainPage;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler?.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Creates the media player anew and fills it from the config's media folder.
        /// </summary>
        internal void AddMediaplayer()
        {
            try
            {
                // The old player is stopped before the field is overwritten, since the field is
                // this window's only reference to it.
                MediaPlayerUI xOldPlayer = m_xMediaPlayer;
                xOldPlayer?.Stop();
                m_xMediaPlayer = new MediaPlayerUI();

                // App creates the config handler only after this window, so either step may be
                // null. A missing, empty or absent folder leaves the new player without entries.
                string sMediaPath = Globals.m_xConfigHandler?.m_xConfig?.m_sMediaPath;
                if (!string.IsNullOrWhiteSpace(sMediaPath) && Directory.Exists(sMediaPath))
                {
                    m_xMediaPlayer.AddEntryRange(sMediaPath);
                }

                // The frame is switched only when the old player was on screen, so a replacement
                // never pushes itself in front of another page.
                if (xOldPlayer != null && PageFrame.Content == xOldPlayer)
                {
                    PageFrame.Content = m_xMediaPlayer;
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Shows or hides the media player's menu entry; a player that is turned off stops playing.
        /// </summary>
        internal void MediaPlayerStateChanged(bool bEnabled)
        {
            try
            {
                if (bEnabled)
                {
                    // A player is created only when none exists, so turning the player on twice
                    // keeps its list.
                    if (m_xMediaPlayer == null)
                    {
                        AddMediaplayer();
                    }
                    Menu.GetItemByName(m_sMediaPlayerEntry).Visibility = Visibility.Visible;
                }
                else
                {
                    m_xMediaPlayer?.Stop();
                    Menu.GetItemByName(m_sMediaPlayerEntry).Visibility = Visibility.Collapsed;
                    // A hidden entry must not leave its page on screen, so the frame falls back to
                    // the main page.
                    if (PageFrame.Content == m_xMediaPlayer)
                    {
                        PageFrame.Content = m_xMainPage;
                    }
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        internal void SetHardwareAcceleration(bool bDisable)
        {
            // RenderOptions.ProcessRenderMode applies to every WPF window of the process, not only
            // this one.
            RenderOptions.ProcessRenderMode = bDisable ? RenderMode.SoftwareOnly : RenderMode.Default;
        }

        internal void AddLinkPermissionEntry(UserInfo xUserInfo)
        {
            m_xLinkPermissionPage.AddUser(xUserInfo);
        }

        /// <summary>
        /// Shows the profile the bot connects with on the connection page and in the log.
        /// </summary>
        internal void ConnectionStateChanged(ConnectionState eState, Profil xProfil)
        {
            try
            {
                // App runs the bot's Run on a background thread, so this can be raised off the UI
                // thread. Dispatcher.Invoke repeats the call on the UI thread and blocks the bot's
                // thread until it returns.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() => ConnectionStateChanged(eState, xProfil));
                    return;
                }

                // The new page is not put into PageFrame, so it reaches the screen the next time
                // Connection Info is chosen.
                m_xConnectionInfoPage = new ConnectionInfo(xProfil);
                // The entry reads the state's name and the channel, e.g. "Connected somechannel".
                m_xMainPage.Log.AddEntry("Connection", eState + " " + xProfil.sChannelName);
                if (eState == ConnectionState.Connected)
                {
                    // Both tasks are started and not awaited, so the bot's thread waiting in
                    // Invoke is not held up. _SetChannelDataAsync catches its own errors.
                    _ = m_xMainPage.ChangeTwitchSourceAsync(xProfil.sChannelName);
                    _ = _SetChannelDataAsync(xProfil);
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Asks for the channel's Twitch data off the UI thread and the bot's read loop, and shows it on the connection page.
        /// </summary>
        private async Task _SetChannelDataAsync(Profil xProfil)
        {
            try
            {
                // Task.Run keeps the blocking request off the UI thread. The continuation resumes
                // on the UI thread this method was started from, so the page below is built there.
                // If Item2 is not a TwitchUser, the 'as' cast leaves xUserData null.
                xProfil.xUserData = await Task.Run(() => Globals.m_xRestClient.RequestUserData(xProfil.sChannelName).Item2 as TwitchUser);
                m_xConnectionInfoPage = new ConnectionInfo(xProfil);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        private void Menu_MenuItemClicked(string sName, string sHiddenInfo)
        {
            try
            {
                // A name without a case does nothing.
                switch (sName)
                {
                    case "Main":
                        PageFrame.Content = m_xMainPage;
                        break;
                    case "Commands":
                        // Filled from the config's command list only when first made; later visits
                        // reuse it as it is.
                        if (m_xCommandsPage == null)
                        {
                            m_xCommandsPage = new Commands();
                            foreach (var xCommand in Globals.m_xConfigHandler.m_xConfig.m_lxCommands)
                            {
                                m_xCommandsPage.CommandsViewerControl.AddEntry(xCommand);
                            }
                        }
                        PageFrame.Content = m_xCommandsPage;
                        break;
                    case "Info":
                        m_xInfoPage ??= new Info();
                        m_xInfoPage.Visibility = Visibility.Visible;
                        PageFrame.Content = m_xInfoPage;
                        break;
                    case "Settings":
                        PageFrame.Content = m_xSettingsPage;
                        break;
                    case "Extras":
                        // The ??= expression yields the stored page, so the frame gets the same
                        // instance on every visit.
                        PageFrame.Content = m_xExtrasPage ??= new Extras();
                        break;
                    case "Connection Info":
                        PageFrame.Content = m_xConnectionInfoPage;
                        break;
                    case "Link Permissions":
                        PageFrame.Content = m_xLinkPermissionPage;
                        break;
                    case "Statistics":
                        // A new page on every visit, unlike the other pages, which are kept.
                        PageFrame.Content = new StatisticsPage();
                        break;
                    case "Twitch Dashboard":
                        m_xTwitchDashboard ??= new TwitchDashboard();
                        PageFrame.Content = m_xTwitchDashboard;
                        // m_xIrcBot is null until it is set elsewhere; then the dashboard is shown
                        // without changing its source.
                        if (Globals.m_xIrcBot != null)
                        {
                            _ = m_xTwitchDashboard.ChangeTwitchSourceAsync(Globals.m_xIrcBot.GetChannel());
                        }
                        break;
                    case m_sMediaPlayerEntry:
                        // The entry becomes visible only through MediaPlayerStateChanged(true),
                        // which creates the player first.
                        m_xMediaPlayer.Visibility = Visibility.Visible;
                        PageFrame.Content = m_xMediaPlayer;
                        break;
                }
            }
            catch (Exception e)
            {
                // A failing page is logged and recorded, and the menu stays usable.
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }
    }
}
