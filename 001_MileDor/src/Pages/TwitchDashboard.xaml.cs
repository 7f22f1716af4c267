/*
 * Hosts a WebView2 control that shows a Twitch channel's dashboard page. The constructor starts
 * WebView2 core initialisation without waiting for it. ChangeTwitchSourceAsync waits until the
 * control is loaded and then points it at the dashboard for the given channel. Failures are logged
 * and reported with a CryMessagebox.
 */
using SyriNex;
using SyriNex.Core;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MileDor.Pages
{
    /// <summary>
    /// Interaction logic for TwitchDashboard.xaml
    /// </summary>
    public partial class TwitchDashboard : Page
    {
        public TwitchDashboard()
        {
            InitializeComponent();

            try
            {
                // The task is discarded, so only exceptions thrown before its first await reach
                // the catch below. Later failures are handled inside EnsureWebViewAsync.
                _ = EnsureWebViewAsync();
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                CryMessagebox.Create("Something went wrong while loading the dashboard, either try again or restart the bot please.");
                return;
            }
        }

        private async Task EnsureWebViewAsync()
        {
            try
            {
                await webView.EnsureCoreWebView2Async();
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                CryMessagebox.Create("Something went wrong while loading the dashboard, either try again or restart the bot please.");
            }
        }

        internal async Task ChangeTwitchSourceAsync(string sChannel)
        {
            try
            {
                // The loop checks IsLoaded once a second and has no limit, so the method waits for
                // as long as the control stays unloaded.
                while (!this.webView.IsLoaded)
                {
                    await Task.Delay(1000);
                }

                // The channel name is added to the URL as given, with no encoding, to build that
                // channel's dashboard path.
                webView.Source = new Uri("https://twitch.tv/" + sChannel + "/dashboard");
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                CryMessagebox.Create("Something went wrong while loading the dashboard, either try again or restart the bot please.");
                return;
            }
        }
    }
}
