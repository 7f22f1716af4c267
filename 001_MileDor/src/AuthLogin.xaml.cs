/*
 * Runs a Twitch implicit-grant OAuth login inside an embedded WebView2 and stores the returned
 * access token in Globals.m_sOAuth. On load, it starts WebView2 initialization and, without
 * awaiting it, waits for the browser control to load, then subscribes to source changes and opens
 * the authorize page. Each navigation is inspected. When the browser is redirected to localhost
 * with an access_token in the URL, the token is extracted and the window closes. Closing without a
 * token shuts the application down.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace MileDor
{
    public partial class AuthLogin
    {
        /// <summary>
        /// Defaults to an empty lambda, so calling Log needs no null check even when nothing is
        /// subscribed.
        /// </summary>
        public event Action<string, string, SyriNex.WPF.ELogStatus> Log = (e, s, t) => { };

        /// <summary>
        /// https://dev.twitch.tv/docs/authentication/getting-tokens-oauth#implicit-grant-flow
        /// https://id.twitch.tv/oauth2/authorize?response_type=token&client_id=YOUR_CLIENT_ID&redirect_uri=http://localhost&scope=viewing_activity_read&state=c3ab8aa609ea11e793ae92361f002671
        /// </summary>
        public AuthLogin()
        {
            InitializeComponent();
        }

        internal async Task ChangeTwitchSourceAsync()
        {
            try
            {
                // Polls once per second until the control is loaded; each wait is awaited, so the
                // UI thread is not blocked.
                while (!webView.IsLoaded)
                {
                    await Task.Delay(1000);
                    continue;
                }
                // The handler is attached before Source is set, so the redirect back to localhost
                // is observed.
                webView.SourceChanged += WebView_SourceChanged;
                webView.Source = new Uri($"https://id.twitch.tv/oauth2/authorize?response_type=token&client_id=YOUR_CLIENT_ID&redirect_uri=http://localhost&scope=viewing_activity_read&state=c3ab8aa609ea11e793ae92361f002671");
            }
            catch (Exception x)
            {
                Globals.m_xLogHandler.LogError(x.ToString());
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), x);
                Log("Error", x.ToString(), SyriNex.WPF.ELogStatus.ERROR);
            }
        }
        private void WebView_SourceChanged(object sender, Microsoft.Web.WebView2.Core.CoreWebView2SourceChangedEventArgs e)
        {
            if (webView.Source.ToString().Contains("localhost") && webView.Source.ToString().Contains("access_token"))
            {
                string input = webView.Source.ToString();
                // Each match captures one key=value pair, and \w+ stops at the next '&'; for
                // example "access_token=abc123&scope=x" yields "access_token=abc123", which the
                // split at '=' turns into "abc123".
                Regex regex = new Regex("((?'token'access_token=\\w+)|(?'state'state=\\w+)|(?'type'token_type=\\w+))");
                foreach (Match match in regex.Matches(input))
                {
                    if (!string.IsNullOrWhiteSpace(match.Groups["token"].Value))
                    {
                        Globals.m_sOAuth = match.Groups["token"].Value.Split('=')[1];
                    }
                    else if (!string.IsNullOrWhiteSpace(match.Groups["state"].Value))
                    {
                        string state = match.Groups["state"].Value.Split('=')[1];
                    }
                    else if (!string.IsNullOrWhiteSpace(match.Groups["type"].Value))
                    {
                        string type = match.Groups["type"].Value.Split('=')[1];
                    }
                }
            }
            // This check runs on every source change, so any token already stored closes the
            // window at that point.
            if (!string.IsNullOrWhiteSpace(Globals.m_sOAuth))
            {
                Close();
            }
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BringIntoView();
            Task tEnsure = webView.EnsureCoreWebView2Async();
#pragma warning disable 4014
            ChangeTwitchSourceAsync();
#pragma warning restore 4014
            try
            {
                // Awaited here so that initialization failures reach the logging below.
                await tEnsure;
            }
            catch (Exception x)
            {
                Globals.m_xLogHandler.LogError(x.ToString());
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), x);
                Log("Error", x.ToString(), SyriNex.WPF.ELogStatus.ERROR);
            }
        }

        /// <summary>
        /// Also runs when the source-change handler calls Close(); once a token is stored, the
        /// close goes ahead normally.
        /// </summary>
        private void CryWindowDesignable_Closing(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Globals.m_sOAuth))
            {
                App.Current.Shutdown();
            }
        }
    }
}
