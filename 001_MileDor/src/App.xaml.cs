/*
 * The program's entry: sets up the logs and the shared state, shows the loader while it checks for
 * updates and prepares the bot's files, runs the first-start wizard, loads the config and the profile,
 * signs in to Twitch and starts the bot with its commands, database and osu! MSN. At exit it keeps the
 * statistics, stops the bot and reports the collected errors.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MileDor.Bot.Command;
using MileDor.Bot.Twitch;
using MileDor.Bot.Utils;
using MileDor.Bot.Utils.Config;
using MileDor.Bot.Utils.Environment;
using MileDor.Bot.Utils.FirstStart;
using MileDor.Bot.Utils.Info;
using MileDor.Osu;
using Newtonsoft.Json;
using SyriNex;

namespace MileDor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Bot.Bot m_xBot;
        private OsuMSN m_xOsuMSN;

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // the logs and the shared state (the path, the exception manager and the statistics are set in Globals)
                Globals.m_xLogHandler = new LogHandler(Globals.m_sBotPath + "NetLog.txt", Globals.m_sBotPath + "TwitchAPILog.txt", Globals.m_sBotPath + "ErrorLog.txt");
                Globals.m_sMsnSong = "-";
                Globals.m_sMsnDiff = "";

                // the start's windows close one after the other; once the main window is shown, closing it ends the program
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                // the loader: its update check waits on async code, so it runs on a worker thread
                Loader xLoader = new Loader();
                Window xLoaderWindow = new Window { Content = xLoader, Title = "DordaTor", Width = 400, Height = 300, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                xLoaderWindow.Show();
                await Task.Run(() =>
                {
                    xLoader.CheckForUpdates();
                    xLoader.StartBotPreperations();
                });

                // the first start: the wizard writes what is missing of the config and the profile
                bool bConfig = File.Exists(Globals.m_sBotPath + "configs.cfg");
                bool bProfil = File.Exists(Globals.m_sBotPath + @"profiles\default.prf");
                if (!bConfig || !bProfil)
                {
                    StartupControl xStartupControl = new StartupControl(!bConfig && !bProfil ? StartupControlStyles.Standard : bConfig ? StartupControlStyles.Profil : StartupControlStyles.Config);
                    Window xStartupWindow = new Window { Content = xStartupControl, Title = "DordaTor", Width = 600, Height = 500, WindowStartupLocation = WindowStartupLocation.CenterScreen };
                    bool bFinished = false;
                    xStartupControl.Closing += () =>
                    {
                        bFinished = true;
                        xStartupWindow.Close();
                    };
                    xStartupWindow.ShowDialog();
                    if (!bFinished)
                    {
                        Shutdown();
                        return;
                    }
                }

                // the main window, the config and the profile; the branch is shown before the config handler exists, so it asks for no update
                MainPage xMainPage = new MainPage();
                xMainPage.m_xSettingsPage.UpdateBranchCombobox.SelectedItem = Globals.m_xBotInfo.GetBranch().ToString();
                Globals.m_xConfigHandler = new ConfigHandler(xMainPage);
                await Task.Run(() =>
                {
                    xLoader.LoadConfig();
                    Globals.m_xConfigHandler.CheckPriviliged();
                });
                xMainPage.m_xLinkPermissionPage.FillPermits();
                Profil xProfil = ProfilReader.Read(Globals.m_sBotPath + @"profiles\default.prf");
                xLoaderWindow.Close();
                xLoader.Dispose();

                Bot.Utils.EventHandler.LogEvent xLog = (sName, sDescription, eLogStatus) => xMainPage.m_xMainPage.Log.AddEntry(sName, sDescription, eLogStatus);

                // Twitch sign-in (AuthLogin ends the program when it is closed without a token), the REST client and the environment
                AuthLogin xAuthLogin = new AuthLogin();
                xAuthLogin.Log += xLog.Invoke;
                xAuthLogin.ShowDialog();
                if (string.IsNullOrWhiteSpace(Globals.m_sOAuth))
                {
                    return;
                }

                Globals.m_bBotRunning = true;
                Globals.m_xRestClient = new RestClient("https://api.twitch.tv/", "YOUR_CLIENT_ID");
                Globals.m_xRestClient.Log += xLog;

                Globals.m_xEnvironmentController = new EnvironmentController();
                try
                {
                    // the affinity that the environment panel saved takes effect at the start
                    Process.GetCurrentProcess().ProcessorAffinity = (IntPtr)Convert.ToInt32(Globals.m_xEnvironmentController.GetAffinity(), 2);
                }
                catch (Exception ex)
                {
                    Globals.m_xLogHandler.LogError(ex.ToString());
                }

                MainWindow = xMainPage;
                ShutdownMode = ShutdownMode.OnMainWindowClose;
                xMainPage.Show();

                // the bot: connect and join, the chatters' table, the read loop, the commands, osu! MSN and the timer commands
                m_xBot = new Bot.Bot();
                m_xBot.Log += xLog;
                m_xBot.ConnectionStateChanged += xMainPage.ConnectionStateChanged;
                // the commands take the main window that Run hands the bot, so they are assigned once it is connected, before the first chat line is read
                m_xBot.ConnectionStateChanged += (eState, xConnectedProfil) =>
                {
                    if (eState == ConnectionState.Connected)
                    {
                        m_xBot.AssignCommands();
                    }
                };
                xMainPage.m_xSettingsPage.eCommandCDUpdate += m_xBot.UpdateCommandCooldown;
                DatabaseHandler.Log += xLog;

                m_xBot.ProfilChanged(xProfil);

                Globals.m_xDBHandler = new DatabaseHandler(Globals.m_sBotPath + "database.db", true);
                try
                {
                    Globals.m_xDBHandler.CreateTable(xProfil.sChannelName);
                }
                catch (SQLiteException ex) when (ex.Message.Contains("already exists"))
                {
                    // the channel's table is kept from an earlier start
                }

                new Thread(() => m_xBot.Run(xMainPage)) { IsBackground = true }.Start();

                if (Globals.m_xConfigHandler.m_xConfig.m_bNpMSN)
                {
                    m_xOsuMSN = new OsuMSN();
                    m_xOsuMSN.Log += xLog;
                    m_xOsuMSN.MSNLog += (sMSNInfo, bPlaying) =>
                    {
                        if (Globals.m_xConfigHandler.m_xConfig.m_bShowMapChangeInLog)
                        {
                            xMainPage.m_xMainPage.Log.AddEntry("Map", sMSNInfo);
                        }
                    };
                    m_xOsuMSN._StartMSN();
                }

                foreach (var xCommand in Globals.m_xConfigHandler.m_xConfig.m_lxCommands.Where(xCommand => xCommand.eFeature == EFeatureType.Timer))
                {
                    // a command read from the config may have started its timer already: Dispose releases it, so each timer runs once
                    xCommand.Dispose();
                    xCommand.StartTimer();
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler?.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                CryMessagebox.Create("Something went wrong while starting the bot, please check ErrorLog.txt and restart it!");
                Shutdown();
            }
        }

        // the statistics are kept, the bot and osu! MSN stopped and the collected errors reported
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                Globals.m_xBotTotalStatistics.AddToStatistics(Globals.m_xBotLiveStatistics);
                File.WriteAllText(Globals.m_sBotPath + "statistics.json", JsonConvert.SerializeObject(Globals.m_xBotTotalStatistics), Encoding.UTF8);

                m_xBot?.Stop();
                m_xOsuMSN?.Dispose();
                Globals.m_bBotRunning = false;

                Globals.m_xExceptionManager.ReportExceptions();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler?.LogError(ex.ToString());
            }
        }
    }
}
