/*
 * Hosts the main bot page: an Info sub page shown in InfoFrame, a WebView2 control showing a
 * Twitch channel's popout chat, a log panel and a checkbox for one config option. The constructor
 * subscribes to the global exception manager, so any recorded exception turns the log's status
 * image to ERROR, and Dispose removes that subscription. The web view's core is initialized when
 * the page loads, and ChangeTwitchSourceAsync waits until the control is loaded before pointing it
 * at a channel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Threading.Tasks;

using MileDor.Pages.SubPages.Main;

namespace MileDor.Pages
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : Page, IDisposable
    {
        #region Members
        private bool disposedValue;

        /// <summary>
        /// Created with the page and shown in InfoFrame by the constructor.
        /// </summary>
        internal SubPages.Main.Info m_xInfoWindow = new SubPages.Main.Info();
        #endregion



        #region Constructor
        public Main()
        {
            try
            {
                InitializeComponent();
                Loaded += Main_Loaded;

                InfoFrame.Content = m_xInfoWindow;

                BringIntoView();

                // Events
                Globals.m_xExceptionManager.ExceptionCaught += _ExceptionManager_ExceptionCaught;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // Rethrows a new exception carrying the full text of the original, so the caller
                // sees the details but not the original exception type.
                throw new Exception(e.ToString());
            }
        }
        #endregion



        #region Functions
        private async void Main_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BringIntoView();
                // Errors are logged and shown in the log panel instead of thrown, since an async
                // void handler has no caller to catch them.
                await webView.EnsureCoreWebView2Async();
            }
            catch (Exception xException)
            {
                Globals.m_xLogHandler.LogError(xException.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), xException);
                Log.AddEntry("Error", xException + "", SyriNex.WPF.ELogStatus.ERROR);
            }
        }

        internal async Task ChangeTwitchSourceAsync(string sChannel)
        {
            try
            {
                // Polls once a second until the control is loaded; if it never loads, the task
                // keeps waiting.
                while (!webView.IsLoaded)
                {
                    await Task.Delay(1000);
                }
                // The channel name becomes a path segment of the Twitch popout chat address.
                webView.Source = new Uri("https://www.twitch.tv/" + sChannel + "/chat?popout=");
            }
            catch (Exception xException)
            {
                Globals.m_xLogHandler.LogError(xException.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), xException);
                Log.AddEntry("Error", xException + "", SyriNex.WPF.ELogStatus.ERROR);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls harmless. The explicit path unsubscribes,
            // so the global exception manager no longer keeps this page reachable through its
            // handler.
            if (!disposedValue)
            {
                if (disposing)
                {
                    Globals.m_xExceptionManager.ExceptionCaught -= _ExceptionManager_ExceptionCaught;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Events
        private void ShowMapChangesCheckBox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            try
            {
                // Stores true only for Checked and false for any other state, saving on every
                // click.
                Globals.m_xConfigHandler.m_xConfig.m_bShowMapChangeInLog = ShowMapChangesCheckBox.CheckStatus == SyriNex.WPF.CheckState.Checked;
                Globals.m_xConfigHandler.SaveSettings();
            }
            catch (Exception xException)
            {
                Globals.m_xLogHandler.LogError(xException.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), xException);
            }
        }

        private void _ExceptionManager_ExceptionCaught()
        {
            try
            {
                // When raised off the UI thread, the handler reposts itself to the page's
                // dispatcher without waiting, since the Log control can only be changed on its own
                // thread.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.BeginInvoke(new Bot.Utils.EventHandler.EmptyEvent(_ExceptionManager_ExceptionCaught));
                    return;
                }

                Log.ImageStatus = SyriNex.WPF.EDescriptionImages.ERROR;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Log.AddEntry("Error", "Something went wrong while changing the exception layout.", SyriNex.WPF.ELogStatus.ERROR);
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }
        #endregion
    }
}
