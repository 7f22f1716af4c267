/*
 * The program's entry: sets up the logs and opens the main window.
 */
using System.Windows;
using MileDor.Bot.Utils;

namespace MileDor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Globals.m_xLogHandler = new LogHandler(Globals.m_sBotPath + "NetLog.txt", Globals.m_sBotPath + "TwitchAPILog.txt", Globals.m_sBotPath + "ErrorLog.txt");

            MainWindow = new MainPage();
            MainWindow.Show();
        }
    }
}
