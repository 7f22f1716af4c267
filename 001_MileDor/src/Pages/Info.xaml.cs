/*
 * Shows the running bot, updater and branch versions, and fills two views in the background. The
 * changelog is requested from a server over NetProtocolBaseV2 and, if no reply comes within 5
 * seconds or the request fails, downloaded over HTTP instead. The server reply and the fallback
 * compete through m_iChangelogState, so only the first to claim it fills the log. Separately, the
 * published version of each of the four branches is downloaded and compared with the running
 * version in a four-column list. The close button only hides the control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MileDor.Bot.Utils;
using SyriNex;
using SyriNex.Network.Protocols;
using SyriNex.WPF;

namespace MileDor.Pages
{
    /// <summary>
    ///     Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : UserControl
    {
        /// <summary>
        /// Set by Client_ReceivedData when the server's changelog arrives; GetVersionInfos waits on
        /// it for up to 5 seconds.
        /// </summary>
        private ManualResetEvent                m_xChangelogFlag;
        private NetProtocolBaseV2               m_xClient;
        /// <summary>
        /// 0 means no source has claimed the changelog, 1 means the server reply has, and 2 means
        /// the download fallback has. It is changed only through Interlocked.CompareExchange, so
        /// exactly one source parses the changelog.
        /// </summary>
        private int                             m_iChangelogState;
        /// <summary>
        /// Separates the command from its argument in requests to the changelog server, giving
        /// "chglog" plus this separator plus the branch name.
        /// </summary>
        private const           string          m_sServerParamSep = "%$%";

        public Info()
        {
            InitializeComponent();
            // Four columns matching the rows CompareVersions adds. The first three are star-sized
            // and share the remaining width equally, while the status column stays at 120 pixels.
            VersionListBox.HeaderCount = new Tuple<int, GridLength[], string[]>(4, new GridLength[]
                                                                                   {
                                                                                       new GridLength(1,
                                                                                                      GridUnitType.Star),
                                                                                       new GridLength(1,
                                                                                                      GridUnitType.Star),
                                                                                       new GridLength(1,
                                                                                                      GridUnitType
                                                                                                         .Star),
                                                                                       new GridLength(120,
                                                                                                      GridUnitType
                                                                                                         .Pixel)
                                                                                   },
                                                                                new[]
                                                                                {
                                                                                    "Branch", "Used Version",
                                                                                    "Available Version",
                                                                                    "Status"
                                                                                });
            BotVerTextBlock.Text      = Globals.m_xBotInfo.GetVersion().ToString();
            UpdaterVerTextBlock.Text  = Globals.m_xBgUpdaterVer.ToString();
            BranchNameTextBlock.Text  = Globals.m_xBotInfo.GetBranch().ToString();
            try
            {
                // Both lookups block on network calls, so each runs on its own thread-pool task
                // and handles its own errors. They run independently and can finish in either
                // order.
                Task.Run(() =>
                         {
                             GetVersionInfos();
                         });
                Task.Run(() =>
                         {
                             CompareVersions();
                         });
            }
            catch
            {
                CryMessagebox.Create("There was an error getting the versions, please try again.");
            }
        }

        /// <summary> 
        /// If asVersion is null the changelog is requested from the server, with a download as fallback.
        /// Otherwise the given changelog lines are parsed and added to the log.
        /// </summary> 
        /// <param name="asVersion">Parameter for internal use</param>
        private void GetVersionInfos(string[] asVersion = null)
        {
            if (asVersion != null)
            {
                try
                {
                    // Copied into a list so the "Ver " prefix can be stripped in place while
                    // scanning by index.
                    List<string> lsBufferList = asVersion.ToList();
                    try
                    {
                        for (int l = 0; l < lsBufferList.Count(); l++)
                        {
                            // Expected block shape is a "{" line, a "Ver x.y.z" line, description
                            // lines, then a "}" line; lines outside blocks are skipped. For
                            // example, "{", "Ver 1.4.2", "Changelog:", "Fixed login", "}" yields
                            // one entry for version 1.4.2 with the text "Fixed login".
                            if (lsBufferList[l] == "{")
                            {
                                l++;
                                // After a "{", l is advanced to the version line. If that line
                                // lacks "Ver ", the block is not parsed and scanning continues
                                // after it.
                                if (lsBufferList[l].StartsWith("Ver "))
                                {
                                    // Removes the four characters "Ver " so Version parses only
                                    // the number. A malformed number throws here and ends the
                                    // whole parse.
                                    lsBufferList[l] = lsBufferList[l].Substring(4);
                                    Version lxNewChangelogVersion = new Version(lsBufferList[l].Trim());
                                    List<string> lsDescription = new List<string>();
                                    l++;
                                    for (; lsBufferList[l] != "}"; l++)
                                    {
                                        // Header lines are dropped so only description text
                                        // reaches the log.
                                        if (!lsBufferList[l].StartsWith("Changelog:") &&
                                            !lsBufferList[l].StartsWith("Ver"))
                                        {
                                            lsDescription.Add(lsBufferList[l]);
                                        }
                                    }

                                    // This method is called from a thread-pool task or from the
                                    // network callback, so the UI log is updated through the
                                    // dispatcher.
                                    Dispatcher.Invoke(() =>
                                                      {
                                                          // Description lines are joined with no separator,
                                                          // then trimmed.
                                                          Log.AddEntry(lxNewChangelogVersion, string.Join("", lsDescription).Trim());
                                                      });
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Wrapped so the report names the failed step and keeps the original
                        // exception as the inner exception.
                        throw new Exception("Failed to get the versions!", ex);
                    }
                }
                catch (Exception e)
                {
                    // Parse failures overwrite CrashReport.txt in the bot folder and are not shown
                    // to the user.
                    File.WriteAllText(Globals.m_sBotPath + @"CrashReport.txt", e?.ToString() ?? "");
                }
                return;
            }
            try
            {
                IPAddress lxAddr = null;
                // Only the first IPv4 address of the configured changelog host is used; a host
                // with none leads to the exception below.
                foreach (var xIP in Dns.GetHostEntry(Globals.m_xConfigHandler.m_xConfig.m_sChangelogHost).AddressList)
                {
                    if (xIP.AddressFamily == AddressFamily.InterNetwork)
                    {
                        lxAddr = xIP;
                        break;
                    }
                }
                if (lxAddr == null)
                {
                    throw new Exception("Could not pass IP");
                }

                // A fresh flag and state are made for each request, so an earlier attempt's
                // outcome does not carry over.
                m_xChangelogFlag = new ManualResetEvent(false);
                m_iChangelogState = 0;
                m_xClient        = new NetProtocolBaseV2(new IPEndPoint(lxAddr, 61325), ENetProtocol.DORDATOR, "");
                m_xClient.ReceivedData += Client_ReceivedData;
                m_xClient.Connect(null, 5000, 90);

                if (m_xClient.Connected)
                {
                    // The answer arrives asynchronously in Client_ReceivedData.
                    m_xClient.Send("chglog" + m_sServerParamSep + Globals.m_xBotInfo.GetBranch().ToString(), "Requesting branch info");
                    // Returns true once Client_ReceivedData has claimed the reply. The flag is set
                    // before parsing, so entries may still be added after this returns. If there
                    // is no reply within 5 seconds, or the connection failed, control falls
                    // through to the fallback.
                    if (m_xChangelogFlag.WaitOne(5000))
                    {
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Socket errors skip the crash report, while other exceptions write one; in both
                // cases the message is shown and the fallback is tried.
                if (!(e is SocketException))
                {
                    File.WriteAllText(Globals.m_sBotPath + @"CrashReport.txt", e?.ToString() ?? "");
                }

                CryMessagebox.Create(
                    @"Could not get the changelog. Trying fallback, if this does not work please try again at a later time.");
            }

            // The fallback claims the changelog only if the server reply has not. If state is
            // already 1 the download is skipped, and a reply that arrives later finds state 2 and
            // is ignored.
            if (Interlocked.CompareExchange(ref m_iChangelogState, 2, 0) != 0)
            {
                return;
            }

            try
            {
                WebClient lxWebClient2 = new WebClient();

                // Each branch has its own download address, and any other branch value uses the
                // stable one. The text is split on CRLF with empty lines removed, which is the
                // line form the parser expects.
                string[] lasData = lxWebClient2.DownloadString
                (
                    Globals.m_xBotInfo.GetBranch() switch
                    {
                        EUpdaterBranch.STABLE => new Uri("https://drive.google.com/uc?export=download&id=STABLE_CHANGELOG_FILE_ID"),
                        EUpdaterBranch.BETA => new Uri("https://drive.google.com/uc?export=download&id=BETA_CHANGELOG_FILE_ID"),
                        EUpdaterBranch.ALPHA => new Uri("https://drive.google.com/uc?export=download&id=ALPHA_CHANGELOG_FILE_ID"),
                        EUpdaterBranch.CUTTING_EDGE => new Uri("https://drive.google.com/uc?export=download&id=CUTTING_EDGE_CHANGELOG_FILE_ID"),
                        _ => new Uri("https://drive.google.com/uc?export=download&id=STABLE_CHANGELOG_FILE_ID")
                    }                        
                ).Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                // Calling with a non-null array takes the parse path and returns without reaching
                // the network code again.
                GetVersionInfos(lasData);
            }
            catch (Exception e)
            {
                // Here a failure both overwrites the crash report and informs the user.
                File.WriteAllText(Globals.m_sBotPath + @"CrashReport.txt", e?.ToString() ?? "");
                CryMessagebox.Create(
                    @"Could not get the changelog. Please try again now or at a later time.");
            }
        }

        private void Client_ReceivedData(IPEndPoint xRemoteAddress, string sHeader, object xData, string sReserved,
                                         string     sType)
        {
            // Accepts only a string payload with the "chglog" header, and only while the state is
            // still 0. Moving it to 1 locks out the fallback.
            if (sHeader == "chglog" && sType == "string" && Interlocked.CompareExchange(ref m_iChangelogState, 1, 0) == 0)
            {
                // Set before parsing so the waiting thread stops blocking at once.
                m_xChangelogFlag.Set();
                GetVersionInfos(((string)xData).Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// Downloads the published version of each branch in the order Stable, Beta, Alpha, Cutting
        /// Edge and adds one row per branch. The "Used Version" column is always the running bot's
        /// version, whatever the branch.
        /// </summary>
        private void CompareVersions()
        {
            try
            {
                WebClient lxWebClient     = new WebClient();
                string    sDownloadedData = lxWebClient.DownloadString(new Uri("https://drive.google.com/uc?export=download&id=STABLE_VERSION_FILE_ID"));
                // The downloaded text must parse as a Version; any failure stops the remaining
                // branches and shows a single message.
                Tuple<string, Brush> xInfo = _GetVersionComparisionStatus(new Version(sDownloadedData));
                // Holds one color per column of a row: index 0 highlights the branch the bot runs
                // on, index 3 carries the status color, and indices 1 and 2 stay null. The same
                // array serves every row, so indices 0 and 3 are reassigned before each AddEntry.
                Brush[] axColors = new Brush[4];
                if (Globals.m_xBotInfo.GetBranch() == EUpdaterBranch.STABLE)
                {
                    axColors[0] = Brushes.LightSkyBlue;
                }
                else
                {
                    axColors[0] = null;
                }

                axColors[3] = xInfo.Item2;
                VersionListBox.AddEntry(new[] {"Stable", Globals.m_xBotInfo.GetVersion().ToString(), sDownloadedData, xInfo.Item1}, axColors);
                sDownloadedData = lxWebClient.DownloadString(new Uri("https://drive.google.com/uc?export=download&id=BETA_VERSION_FILE_ID"));
                xInfo = _GetVersionComparisionStatus(new Version(sDownloadedData));
                if (Globals.m_xBotInfo.GetBranch() == EUpdaterBranch.BETA)
                {
                    axColors[0] = Brushes.LightSkyBlue;
                }
                else
                {
                    axColors[0] = null;
                }
                axColors[3] = xInfo.Item2;
                VersionListBox.AddEntry(new[] {"Beta", Globals.m_xBotInfo.GetVersion().ToString(), sDownloadedData, xInfo.Item1}, axColors);
                sDownloadedData = lxWebClient.DownloadString(new Uri("https://drive.google.com/uc?export=download&id=ALPHA_VERSION_FILE_ID"));
                xInfo           = _GetVersionComparisionStatus(new Version(sDownloadedData));
                if (Globals.m_xBotInfo.GetBranch() == EUpdaterBranch.ALPHA)
                {
                    axColors[0] = Brushes.LightSkyBlue;
                }
                else
                {
                    axColors[0] = null;
                }
                axColors[3] = xInfo.Item2;

                VersionListBox.AddEntry(new[] {"Alpha", Globals.m_xBotInfo.GetVersion().ToString(), sDownloadedData, xInfo.Item1}, axColors);
                sDownloadedData = lxWebClient.DownloadString(new Uri("https://drive.google.com/uc?export=download&id=CUTTING_EDGE_VERSION_FILE_ID"));
                xInfo           = _GetVersionComparisionStatus(new Version(sDownloadedData));
                if (Globals.m_xBotInfo.GetBranch() == EUpdaterBranch.CUTTING_EDGE)
                {
                    axColors[0] = Brushes.LightSkyBlue;
                }
                else
                {
                    axColors[0] = null;
                }
                axColors[3] = xInfo.Item2;
                VersionListBox.AddEntry(new[] {"Cutting Edge", Globals.m_xBotInfo.GetVersion().ToString(), sDownloadedData, xInfo.Item1}, axColors);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                CryMessagebox.Create("Could not get the Branch versions.");
            }
        }

        /// <summary>
        /// Compares a branch's published version with the running one. Published 2.1.0 against
        /// running 2.0.5 gives a CompareTo result above 0, so "Ahead" in pale violet red. Equal
        /// versions give "Same" in light green, and a lower one gives "Behind" in light sky blue.
        /// </summary>
        private Tuple<string, Brush> _GetVersionComparisionStatus(Version vVersionToCompare)
        {
            int iReturn = vVersionToCompare.CompareTo(Globals.m_xBotInfo.GetVersion());
            if (iReturn > 0)
            {
                return new Tuple<string, Brush>("Ahead", Brushes.PaleVioletRed);
            }

            if (iReturn == 0)
            {
                return new Tuple<string, Brush>("Same", Brushes.LightGreen);
            }

            if (iReturn < 0)
            {
                return new Tuple<string, Brush>("Behind", Brushes.LightSkyBlue);
            }

            throw new Exception("Could not compare the versions");
        }

        #region EventHandler

        /// <summary>
        /// Hides the control rather than removing it, so showing it again does not rerun the
        /// constructor's lookups.
        /// </summary>
        private void Button_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        #endregion
    }
}
