/*
 * Drives the bot's startup screen: a spinning loading image, a status line, and the steps that run
 * before the bot starts. CheckForUpdates first compares the installed Updater.exe with the remote
 * version.cfg and, when the remote one is newer, downloads and unpacks the updater zip while
 * showing progress. It then reads the branch header of configs.cfg into Globals.m_xBotInfo and
 * lets UpdateControl decide whether a bot update prompt is shown, waiting until the prompt is
 * hidden. StartBotPreperations and LoadConfig then prepare the registry, files, statistics and
 * config. Every step reports through _ChangeInfo, which works from any thread, and failures are
 * rethrown wrapped in a new Exception.
 */
using SyriNex;
using SyriNex.Core;
using SyriNex.Network;
using SyriNex.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using MileDor.Update;
using MileDor.Bot.Utils.Info;
using System.Net;
using System.Reflection;
using Microsoft.Win32;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.IO.Compression;

namespace MileDor.Bot.Utils.Config
{
    /// <summary>
    /// Interaction logic for Loader.xaml
    /// </summary>
    public partial class Loader : UserControl, IDisposable
    {
        /// <summary>
        /// Prompt shown only when CheckForBotUpdate finds a bot update; it stays hidden until then,
        /// and its Visibility is what that method polls to know the user has answered.
        /// </summary>
        private UpdateControl xUpdateControl = new UpdateControl()
        {
            Visibility = Visibility.Hidden
        };
        /// <summary>
        /// Shared by the version check and the zip download; both start an async download and poll
        /// IsBusy, so the two must run one after the other, as CheckForBGUpdaterUpdate does.
        /// </summary>
        private WebClient wc = new WebClient();
        /// <summary>
        /// Set by the first Dispose call, so the WebClient is released at most once.
        /// </summary>
        private bool disposedValue;

        public Loader()
        {
            InitializeComponent();

            // Turns the embedded Loading bitmap into a WPF BitmapImage through PNG bytes in
            // memory; OnLoad makes EndInit read the whole stream, so the image stays valid after
            // the using block disposes it.
            using (var memory = new MemoryStream())
            {
                MileDor.Properties.Resources.Loading.Save(memory, ImageFormat.Png);
                // Rewinds after Save; otherwise the decoder would start reading at the end of the
                // stream.
                memory.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                LoadingImage.Source = bitmapImage;
            }

            // One full turn per second, repeated forever; the origin (0.5, 0.5) makes the image
            // spin about its center instead of its top-left corner.
            DoubleAnimation rotateAnimation = new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1))
            {
                RepeatBehavior = RepeatBehavior.Forever
            };
            RotateTransform rotateTransform = new RotateTransform();
            LoadingImage.RenderTransform = rotateTransform;
            LoadingImage.RenderTransformOrigin = new Point(0.5, 0.5);
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
        }

        ~Loader()
        {
            // Passes false, so the WebClient is not touched from the finalizer.
            Dispose(false);
        }

        /// <summary>
        /// Waits synchronously on both update checks; any exception from them shows a message,
        /// appends the full exception text to CrashReport.txt in the bot folder and ends the
        /// process with exit code 1.
        /// </summary>
        internal void CheckForUpdates()
        {
            try
            {
                this.CheckForBGUpdaterUpdate().Wait();

                // Fills Globals.m_xBotInfo, which _UpdateRegistry later reads through GetVersion,
                // so this must finish before StartBotPreperations runs.
                this.SetupBotUpdateInfo();
                this.CheckForBotUpdate().Wait();
            }
            catch(Exception e)
            {
                CryMessagebox.Create("Welp something fuck the load up, please check CrashReport.txt for more infos.", MessageboxStyle.Ok);
                File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", e?.ToString() ?? "", Encoding.UTF8);
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// When a newer updater exists, runs RunUpdaterUpdate on a worker thread and, once a second
        /// until it finishes, rewrites the status with one to three dots plus the received rate
        /// when a counter is available.
        /// </summary>
        private async Task CheckForBGUpdaterUpdate()
        {
            try
            {
                if (_CheckForBGUpdaterUpdate().Result)
                {
                    int iInfo = 0;

                    this._ChangeInfo("Found an Update, Downloading...");

                    PerformanceCounterCategory performanceCounterCategory = new PerformanceCounterCategory("Network Interface");
                    PerformanceCounter performanceCounterRecieved = null;

                    // Only the first reported network interface is measured; with no instances the
                    // rate is left out of the status.
                    if (performanceCounterCategory.GetInstanceNames() is var lsInstances && lsInstances.Length > 0)
                    {
                        var counter = lsInstances[0];
                        performanceCounterRecieved = new PerformanceCounter("Network Interface", "Bytes Received/sec", counter);
                    }
                    var downloadDots = new[] { "Downloading.", "Downloading..", "Downloading..." };


                    Task runDownload = Task.Run(RunUpdaterUpdate);

                    while (!runDownload.IsCompleted)
                    {
                        if (performanceCounterRecieved != null)
                        {
                            // NextValue is bytes per second; dividing twice by 1024 turns e.g.
                            // 2,097,152 into "2.000 mb/s".
                            var nMB = performanceCounterRecieved.NextValue() / 1024f / 1024f;
                            // iInfo % 3 cycles the dots: on the fifth tick iInfo is 4, 4 % 3 = 1,
                            // so "Downloading.." is shown.
                            _ChangeInfo($"{downloadDots[iInfo % 3]}" + "\n" + nMB.ToString("0.000") + " mb/s");
                        }
                        else
                        {
                            _ChangeInfo($"{downloadDots[iInfo % 3]}");
                        }
                        iInfo++;
                        await Task.Delay(1000);
                    }
                    // Awaiting the completed task rethrows any exception from RunUpdaterUpdate,
                    // which the catch then wraps.
                    await runDownload;
                    this._ChangeInfo("Applying update...");
                }
            }
            catch(Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// Returns true only when the remote version is strictly newer than the installed
        /// Updater.exe; a missing Updater.exe counts as 1.0.0.0.
        /// </summary>
        private async Task<bool> _CheckForBGUpdaterUpdate()
        {
            try
            {
                var sCurrentVersion = !File.Exists(Globals.m_sBotPath + "Updater.exe") ? "1.0.0.0" : FileVersionInfo.GetVersionInfo(Globals.m_sBotPath + "Updater.exe").FileVersion;

                //Download new version
                var uri = new Uri(_GetUpdateUrl() + "version.cfg");
                // Downloads into a temporary UpdaterVer.cfg and polls IsBusy every 50 ms until the
                // file is complete.
                wc.DownloadFileAsync(uri, Globals.m_sBotPath + "UpdaterVer.cfg");
                while (wc.IsBusy)
                {
                    await Task.Delay(50);
                }

                // Get version from file
                var gotVersion = Globals.m_xBgUpdaterVer = _ParseVersion(File.ReadAllText(Globals.m_sBotPath + "UpdaterVer.cfg"));

                // Parse current installed version
                var currentVersion = _ParseVersion(sCurrentVersion);

                // The temporary file is removed once read; the parsed remote version has already
                // been kept in Globals.m_xBgUpdaterVer.
                File.Delete(Globals.m_sBotPath + "UpdaterVer.cfg");

                return currentVersion.CompareTo(gotVersion) < 0;
            }
            catch(Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// Runs on a worker thread, so it blocks with Wait while polling the zip download and then
        /// unpacks it.
        /// </summary>
        private void RunUpdaterUpdate()
        {
            try
            {
                var uri = new Uri(_GetUpdateUrl() + "backgroundUpdater.zip");
                wc.DownloadFileAsync(uri, Globals.m_sBotPath + "backgroundUpdater.zip");
                while (wc.IsBusy)
                {
                    Task.Delay(100).Wait();
                }
                this.OpenZIPFile();
            }
            catch (Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// Takes only entries whose file name is exactly Updater.exe, extracting them flat into the
        /// bot folder whatever their folder inside the archive, then deletes the zip and any
        /// oldUpdate.cfg.
        /// </summary>
        private void OpenZIPFile()
        {
            try
            {
                string absPath = System.IO.Path.GetFullPath(Globals.m_sBotPath + "backgroundUpdater.zip");

                using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(absPath))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.Name == "Updater.exe")
                        {
                            // ExtractToFile without the overwrite flag fails when the target
                            // exists, so the old Updater.exe is removed first.
                            File.Delete(System.IO.Path.GetFullPath(Globals.m_sBotPath + "Updater.exe"));
                            entry.ExtractToFile(Globals.m_sBotPath + entry.Name);
                        }
                    }
                }
                Task.Delay(500).Wait();
                // Clean up
                File.Delete(absPath);
                if (File.Exists(Globals.m_sBotPath + "oldUpdate.cfg")) { File.Delete(Globals.m_sBotPath + "oldUpdate.cfg"); }
            }
            catch (Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// Reads the branch from a first line of the form [NAME] in configs.cfg and builds
        /// Globals.m_xBotInfo from it and the running assembly's version.
        /// </summary>
        private void SetupBotUpdateInfo()
        {
            try
            {
                this._ChangeInfo("Getting Bot info...");

                if(File.Exists(Globals.m_sBotPath + "configs.cfg"))
                {
                    var lsConfigsFile = File.ReadAllLines(Globals.m_sBotPath + "configs.cfg");
                    if(lsConfigsFile.Length > 0 && lsConfigsFile[0].StartsWith("["))
                    {
                        // Strips the brackets: "[BETA]" has length 6, and Substring(1, 4) gives
                        // "BETA".
                        var sBranch = lsConfigsFile[0].Substring(1, lsConfigsFile[0].Length - 2);

                        // A name that is not an EUpdaterBranch member makes Enum.Parse throw,
                        // ending in CheckForUpdates' crash handling.
                        var nBranch = (EUpdaterBranch)Enum.Parse(typeof(EUpdaterBranch), sBranch);

                        // For STABLE or BETA the file's header is rewritten to [STABLE] with the
                        // other lines kept; nBranch still holds the value read, so BotInfo gets
                        // BETA in that case.
                        if (nBranch == EUpdaterBranch.STABLE || nBranch == EUpdaterBranch.BETA)
                        {
                            List<string> lsConfig = new List<string>() { "[STABLE]" };
                            // Skip first line
                            for (int nLine = 1; nLine < lsConfigsFile.Length; nLine++)
                                lsConfig.Add(lsConfigsFile[nLine]);

                            File.WriteAllLines(Globals.m_sBotPath + "configs.cfg", lsConfig);
                        }
                        Globals.m_xBotInfo = new BotInfo(nBranch, Assembly.GetExecutingAssembly().GetName().Version);
                    }
                    else
                    {
                        // Without a header line, an empty file included, [STABLE] is put in front
                        // of the existing lines and the branch is STABLE.
                        List<string> m_ConfigList = new List<string>() {"[STABLE]"};
                        foreach (var item in lsConfigsFile)
                            m_ConfigList.Add(item);
                        
                        File.WriteAllLines(Globals.m_sBotPath + "configs.cfg", m_ConfigList);
                        Globals.m_xBotInfo = new BotInfo(EUpdaterBranch.STABLE, Assembly.GetExecutingAssembly().GetName().Version);
                    }
                }
                else
                {
                    // With no configs.cfg nothing is written and the branch is STABLE.
                    Globals.m_xBotInfo = new BotInfo(EUpdaterBranch.STABLE, Assembly.GetExecutingAssembly().GetName().Version);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// Shows the prompt when UpdateControl reports an update, with Item2 as the new version
        /// text, then checks every 200 ms until it is hidden and removes it from MainGrid; UI
        /// access goes through the dispatchers so it works from the calling thread.
        /// </summary>
        private async Task CheckForBotUpdate()
        {
            try
            {
                this._ChangeInfo("Check for Bot update...");
                var xUpdate = UpdateControl.CheckForBotUpdate();
                if(xUpdate.Item1)
                {
                    this._ChangeInfo("Found an Update, waiting for User response...");
                    this.MainGrid.Dispatcher.Invoke(new Func<int>(() => { return MainGrid.Children.Add(xUpdateControl); }));
                    xUpdateControl.SetNewVersionText(xUpdate.Item2);
                    xUpdateControl.FillChangelog();
                    xUpdateControl.IgnoreUpdateEvent += XUpdateControl_IgnoreUpdateEvent;


                    this.xUpdateControl.Dispatcher.Invoke(new Func<Visibility>(() => { return xUpdateControl.Visibility = Visibility.Visible; }));
                    while(xUpdateControl.Dispatcher.Invoke(() => xUpdateControl.Visibility) == Visibility.Visible)
                    {
                        await Task.Delay(200);
                    }
                    this.MainGrid.Dispatcher.Invoke(new Action(() => { MainGrid.Children.Remove(xUpdateControl); }));
                } 
            }
            catch (Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// Hiding the prompt is what ends CheckForBotUpdate's wait loop.
        /// </summary>
        private void XUpdateControl_IgnoreUpdateEvent()
        {
            xUpdateControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Registry, curSong.txt, backup cleanup, profiles folder, then statistics; an exception in
        /// one step skips the rest and is rethrown wrapped.
        /// </summary>
        internal void StartBotPreperations()
        {
            try
            {
                this._UpdateRegistry();
                this._RenewingFiles();
                this._DeleteBackupFiles();
                this._CreateNecessaryFiles();
                this._LoadStatistics();
            }
            catch(Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// The handler is attached only while CheckConfig runs; each log message just shows
        /// "Getting config..." again, not its own text.
        /// </summary>
        internal void LoadConfig()
        {
            this._ChangeInfo("Getting config...");
            Globals.m_xConfigHandler.Log += M_xConfigLoader_eLog;
            Globals.m_xConfigHandler.CheckConfig();
            Globals.m_xConfigHandler.Log -= M_xConfigLoader_eLog;
            this._ChangeInfo("Nearly done...");
        }

        private void M_xConfigLoader_eLog(string sInfo)
        {
            this._ChangeInfo("Getting config...");
        }

        /// <summary>
        /// Only an existing key under the current user's hive is updated: a stored Version or Path
        /// that differs from the running bot's is overwritten, and a missing key is neither created
        /// nor changed.
        /// </summary>
        private void _UpdateRegistry()
        {
            this._ChangeInfo("Checking registry...");
            var key = Registry.CurrentUser.OpenSubKey(@"Software\Dorvelor\DordaTor", true);

            // Check if the current version matches the one saved in the registry
            if (key != null)
            {
                if(Version.Parse(key.GetValue("Version").ToString()) != Globals.m_xBotInfo.GetVersion())
                {
                    this._ChangeInfo("Updating registry version...");
                    key.SetValue("Version", Globals.m_xBotInfo.GetVersion(), RegistryValueKind.String);
                }

                // Check if the registry points to the current folder
                if (key.GetValue("Path").ToString() != Globals.m_sBotPath)
                {
                    this._ChangeInfo("Updating registry path...");
                    key.SetValue("Path", Globals.m_sBotPath, RegistryValueKind.String);
                }

                key.Close();
            }
        }

        private void _RenewingFiles()
        {
            try
            {
                // An existing curSong.txt is kept as it is; a new one starts with "-".
                if (!File.Exists(Globals.m_sBotPath + "curSong.txt"))
                {
                    File.WriteAllText(Globals.m_sBotPath + "curSong.txt", "-");
                }
            }
            catch(Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        private void _DeleteBackupFiles()
        {
            try
            {
                int iIter = 0;
                // Only files directly in the bot folder are listed; subfolders are not searched.
                var lsFiles = Directory.GetFiles(Globals.m_sBotPath);
                foreach (var sFile in lsFiles)
                {
                    // The match is anywhere in the file name, not only at its start.
                    if(System.IO.Path.GetFileName(sFile).Contains("backup_"))
                    {
                        // iIter follows the loop position, so lsFiles[iIter] is the same path as
                        // sFile.
                        File.Delete(lsFiles[iIter]);
                    }
                    iIter++;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        private void _CreateNecessaryFiles()
        {
            try
            {
                if (!Directory.Exists(Globals.m_sBotPath + "profiles"))
                {
                    Directory.CreateDirectory(Globals.m_sBotPath + "profiles");
                }
            }
            catch (Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        private void _LoadStatistics()
        {
            try
            {
                // Without statistics.json, Globals.m_xBotTotalStatistics is left unchanged.
                if(!File.Exists(Globals.m_sBotPath + "statistics.json"))
                {
                    return;
                }

                // Any property in the file that Statistics lacks makes deserialization throw; JSON
                // nulls are skipped, so those members keep their defaults.
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Error,
                    ReferenceLoopHandling = ReferenceLoopHandling.Error,
                    NullValueHandling = NullValueHandling.Ignore
                };
                Globals.m_xBotTotalStatistics = JsonConvert.DeserializeObject<Statistics>(File.ReadAllText(Globals.m_sBotPath + "statistics.json"), settings);
            }
            catch(Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        /// <summary>
        /// The address of the update check's files: "UpdateUrl" of the settings in configs.cfg, read
        /// from the file since the check runs before the config is loaded; the default without it.
        /// SettingsPage.StartUpdate hands its host to the updater.
        /// </summary>
        internal static string _GetUpdateUrl()
        {
            try
            {
                // The JSON starts at the first line whose trimmed text begins with "{", which
                // skips a [BRANCH] header; the lines are joined without separators.
                string sJson = string.Join("", File.ReadAllLines(Globals.m_sBotPath + "configs.cfg").SkipWhile(s => !s.TrimStart().StartsWith("{")));
                return (string)JObject.Parse(sJson)["UpdateUrl"] ?? new ConfigV2().m_sUpdateUrl;
            }
            catch
            {
                return new ConfigV2().m_sUpdateUrl;
            }
        }

        private static Version _ParseVersion(string sVersion)
        {
            try
            {
                Version tmp = new Version("1.0.0.0");
                if (Version.TryParse(sVersion, out Version parsed))
                    tmp = parsed;
                return tmp;
            }
            catch(Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        private void _ChangeInfo(string sInfo)
        {
            try
            {
                // Off the UI thread it re-invokes itself synchronously through the dispatcher and
                // returns, so the text is always set on the UI thread.
                if (!this.InfoTextBlock.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(new EventHandler.StringEvent(_ChangeInfo), sInfo);
                    return;
                }

                InfoTextBlock.Text = sInfo;
                // Forces a layout pass so the new text is measured right away.
                InfoTextBlock.UpdateLayout();
            }catch(Exception e)
            {
                throw new Exception(e?.ToString() ?? "");
            }
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the explicit Dispose path releases the WebClient; the finalizer path
                    // skips it.
                    wc.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // The finalizer still runs later, but by then disposedValue is set, so Dispose(false)
            // does nothing.
            Dispose(true);
        }
        #endregion
    }
}
