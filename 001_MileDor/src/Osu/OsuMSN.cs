/*
 * Publishes now-playing osu! data. It passes itself as the IMsnGetter to the Msn it creates, and
 * SetNewMsnString receives artist, title and diff values. Each change updates the shared Globals
 * song and difficulty, writes curSong.txt in the bot path and raises MSNLog. When a difficulty is
 * present, the work runs on a background task under a lock. If the configured songs folder exists,
 * _GetMapInfo finds the matching .osu file, reads the chosen difficulty stats and beatmap IDs, and
 * may post a map link to IRC chat. _StartMSN must run before StopMSN, which only sets Suspend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using static MileDor.Bot.Utils.EventHandler;
using SyriNex.WPF;

namespace MileDor.Osu
{
    internal class OsuMSN : IMsnGetter, IDisposable
    {
        /// <summary>
        /// Created by _StartMSN. StopMSN uses it directly, so _StartMSN has to run first.
        /// </summary>
        private Msn msn;
        /// <summary>
        /// The last link text that was posted, or checked for posting. Both _GetMapInfo and
        /// SetNewMsnString compare against it and update it, so a link one of them just posted is
        /// not sent again by the other, as long as the texts are identical.
        /// </summary>
        private string m_sOldMapLink;
        /// <summary>
        /// Lets only one background task at a time look up a map, write the file and raise MSNLog.
        /// </summary>
        private readonly object m_xLock = new object();

        internal event LogEvent Log;
        internal event MSNChangedEvent MSNLog;

        internal void _StartMSN()
        {
            msn = new Msn(this);
        }

        internal void StopMSN()
        {
            msn.Suspend = true;
        }

        public void SetNewMsnString(Dictionary<string, string> dictionary)
        {
            try
            {
                // Fast exit when the artist - title and diff already match the last published
                // values. A KeyNotFoundException from a missing key ends up in the outer catch.
                if (Globals.m_sMsnSong == dictionary["artist"] + " - " + dictionary["title"] && Globals.m_sMsnDiff == dictionary["diff"])
                    return;
                try
                {
                    // A blank difficulty is published straight away on the calling thread with no
                    // map lookup. A non-blank one is handed to a background task.
                    if (!string.IsNullOrWhiteSpace(dictionary["diff"]))
                    {
                        System.Threading.Tasks.Task.Run(() =>
                        {
                            try
                            {
                            lock (m_xLock)
                            {
                            // Checked again inside the lock because several tasks can be queued
                            // for the same change. A task that waited behind one that already
                            // published the change stops here.
                            if (Globals.m_sMsnSong == dictionary["artist"] + " - " + dictionary["title"] && Globals.m_sMsnDiff == dictionary["diff"])
                                return;
                            OsuMapInfo xOsuMap = new OsuMapInfo();
                            string sFullInfo = "";
                            // With no existing songs folder configured, the song and difficulty
                            // are still published, only without stats or a link.
                            if (Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath != null && Directory.Exists(Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath))
                            {
                                _GetMapInfo($"{dictionary["artist"]} - {dictionary["title"]}", dictionary["diff"], ref xOsuMap);
                                if (Globals.m_xConfigHandler.m_xConfig.m_bNpAutoPost)
                                {
                                    string sLink = $"{dictionary["artist"]} - {dictionary["title"]} [{dictionary["diff"]}] Link: https://osu.ppy.sh/" + (!string.IsNullOrWhiteSpace(xOsuMap.sBeatmapID) ? $"b/{xOsuMap.sBeatmapID}" : $"s/{xOsuMap.sBeatmapSetID}");
                                    // _GetMapInfo has usually just posted and recorded this exact
                                    // text already, so this check normally stops a second post.
                                    if (m_sOldMapLink != sLink)
                                    {
                                        if (!string.IsNullOrWhiteSpace(xOsuMap.sBeatmapID))
                                            Globals.m_xIrcBot.SendChatMessage(sLink);
                                        else if (!string.IsNullOrWhiteSpace(xOsuMap.sBeatmapSetID))
                                            Globals.m_xIrcBot.SendChatMessage($"{dictionary["artist"]} - {dictionary["title"]} [{dictionary["diff"]}] Link: https://osu.ppy.sh/s/{xOsuMap.sBeatmapSetID}");
                                    }
                                    // Recorded even when neither ID was found and nothing was
                                    // sent.
                                    m_sOldMapLink = sLink;
                                }

                                // Stats are always in CS AR OD HP order. A stat whose Show flag is
                                // off stays null and leaves only a space, which Trim removes at
                                // the ends. For example, CS 4 and OD 8 alone give "CS:4  OD:8".
                                sFullInfo = $"{xOsuMap.sCS} {xOsuMap.sAR} {xOsuMap.sOD} {xOsuMap.sHP}".Trim();
                            }
                            Globals.m_sMsnSong = $"{dictionary["artist"]} - {dictionary["title"]}";
                            Globals.m_sMsnDiff = dictionary["diff"];

                            // Writes text such as "Artist - Title [Hard] {CS:4 AR:9}". The braces
                            // are left out when there are no stats.
                            System.IO.File.WriteAllText(Globals.m_sBotPath + "curSong.txt", $"{Globals.m_sMsnSong} [{Globals.m_sMsnDiff}]{(!string.IsNullOrWhiteSpace(sFullInfo) ? " {" + sFullInfo + "}" : "")}", System.Text.Encoding.UTF8);
                            // The second argument is true on this path with a difficulty and false
                            // on the blank-difficulty path.
                            MSNLog.Invoke(Globals.m_sMsnSong + " [" + dictionary["diff"] + "]" + (!string.IsNullOrWhiteSpace(sFullInfo) ? " {" + sFullInfo + "}" : ""), true);
                            }
                            }
                            catch (Exception ex)
                            {
                                Globals.m_xLogHandler.LogError(ex.ToString());
                                // IO exceptions go to the error log but are not raised through the
                                // Log event.
                                if (Log != null && !(ex is System.IO.IOException))
                                    Log.Invoke("MSN Error", ex.ToString(), ELogStatus.ERROR);
                            }
                        });
                    }
                    else
                    {
                        // A blank difficulty clears m_sMsnDiff, so a later update with any
                        // non-blank difficulty for the same song does not take the early exit.
                        Globals.m_sMsnSong = dictionary["artist"] + " - " + dictionary["title"];
                        Globals.m_sMsnDiff = "";
                        System.IO.File.WriteAllText(Globals.m_sBotPath + "curSong.txt", dictionary["artist"] + " - " + dictionary["title"], System.Text.Encoding.UTF8);
                        MSNLog.Invoke(dictionary["artist"] + " - " + dictionary["title"], false);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures from the calling-thread path. Exceptions inside the task
                    // are handled by the task's own catch.
                    Globals.m_xLogHandler.LogError(ex.ToString());
                    if (Log != null && !(ex is System.IO.IOException))
                        Log.Invoke("MSN Error", ex.ToString(), ELogStatus.ERROR);
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                if (Log != null && !(ex is System.IO.IOException))
                    Log.Invoke("MSN Error", ex.ToString(), ELogStatus.ERROR);
            }
        }

        /// <summary>
        /// Finds the beatmap folder by checking whether either _Replace variant of "Artist - Title"
        /// appears anywhere in a folder path. Among those folders, it picks the one holding a file
        /// whose name ends in "[diff].osu". It then fills xOsuMap from that file's lines, up to the
        /// first line that contains [TimingPoints]. Any failure is rethrown as a new Exception to
        /// the caller's catch.
        /// </summary>
        private void _GetMapInfo(string sMapName, string diff, ref OsuMapInfo xOsuMap)
        {
            try
            {
                string[] lsReplace = _Replace(sMapName);

                string sMapName_1 = lsReplace[0];
                string sMapName_2 = lsReplace[1];
                string sDirPath = "";
                string[] lsDir = Directory.GetDirectories(Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath);
                List<string> lsFileFolder = new List<string>();
                // Sorting fixes the scan order. The break leaves only the inner loop, so when
                // several folders hold the difficulty file, the last one in sorted order wins.
                Array.Sort(lsDir);
                foreach (string sFolderPath in lsDir)
                {
                    if (sFolderPath.Contains(sMapName_1) || sFolderPath.Contains(sMapName_2))
                        lsFileFolder.Add(sFolderPath);
                }
                foreach (string sFolderPath in lsFileFolder)
                {
                    foreach (string sFilePath in Directory.GetFiles($"{sFolderPath}", "*.osu"))
                    {
                        if (Path.GetFileName(sFilePath).EndsWith($"[{diff}].osu"))
                        {
                            sDirPath = sFolderPath;
                            break;
                        }
                    }
                }
                if (sDirPath != "")
                {
                    string[] sFiles = Directory.GetFiles($"{sDirPath}", "*.osu");
                    // The array is sized by file count only so that the sAllLines[0] check has an
                    // element to look at. It is replaced by the file's lines once the difficulty
                    // file is found.
                    string[] sAllLines = new string[sFiles.Length];
                    foreach (string sPath in sFiles)
                    {
                        if (Path.GetFileName(sPath).EndsWith($"[{diff}].osu"))
                        {
                            sAllLines = File.ReadAllLines(sPath);
                            break;
                        }
                    }
                    if (sAllLines[0] != null)
                    {
                        bool bLinkSet = false;
                        foreach (string lines in sAllLines)
                        {
                            string[] sFinal;
                            if (lines.Contains("HPDrainRate:") && Globals.m_xConfigHandler.m_xConfig.m_bShowHP)
                            {
                                // Splitting on ':' turns "ApproachRate:9.2" into
                                // ["ApproachRate","9.2"], which gives "AR:9.2". Because of the
                                // else-if chain, a stat whose Show flag is off falls through to
                                // the ID checks below.
                                sFinal = Regex.Split(lines, "[:]");
                                xOsuMap.sHP = $"HP:{sFinal[1].Trim()}";
                            }
                            else if (lines.Contains("CircleSize:") && Globals.m_xConfigHandler.m_xConfig.m_bShowCS)
                            {
                                sFinal = Regex.Split(lines, "[:]");
                                xOsuMap.sCS = $"CS:{sFinal[1].Trim()}";
                            }
                            else if (lines.Contains("OverallDifficulty:") && Globals.m_xConfigHandler.m_xConfig.m_bShowOD)
                            {
                                sFinal = Regex.Split(lines, "[:]");
                                xOsuMap.sOD = $"OD:{sFinal[1].Trim()}";
                            }
                            else if (lines.Contains("ApproachRate:") && Globals.m_xConfigHandler.m_xConfig.m_bShowAR)
                            {
                                sFinal = Regex.Split(lines, "[:]");
                                xOsuMap.sAR = $"AR:{sFinal[1].Trim()}";
                            }
                            else if (lines.Contains("BeatmapID:"))
                            {
                                sFinal = Regex.Split(lines, "[:]");
                                xOsuMap.sBeatmapID = sFinal[1].Trim();
                            }
                            else if (lines.Contains("BeatmapSetID:"))
                            {
                                sFinal = Regex.Split(lines, "[:]");
                                xOsuMap.sBeatmapSetID = sFinal[1].Trim();
                            }

                            // Posts on the first ID line in the file, whether it is BeatmapID or
                            // BeatmapSetID. bLinkSet stops a second post from the same file. The
                            // ID is taken from sFinal[1] without Trim.
                            if (Globals.m_xConfigHandler.m_xConfig.m_bNpAutoPost)
                            {
                                if (lines.Contains("BeatmapID:") && !bLinkSet)
                                {
                                    sFinal = Regex.Split(lines, "[:]");
                                    if (m_sOldMapLink != $"{sMapName} [{diff}] Link: https://osu.ppy.sh/b/{sFinal[1]}")
                                    {
                                        Globals.m_xIrcBot.SendChatMessage($"{sMapName} [{diff}] Link: https://osu.ppy.sh/b/{sFinal[1]}");
                                        m_sOldMapLink = $"{sMapName} [{diff}] Link: https://osu.ppy.sh/b/{sFinal[1]}";
                                    }
                                    bLinkSet = true;
                                }
                                else if (lines.Contains("BeatmapSetID:") && !bLinkSet)
                                {
                                    sFinal = Regex.Split(lines, "[:]");
                                    if (m_sOldMapLink != $"{sMapName} [{diff}] Link: https://osu.ppy.sh/s/{sFinal[1]}")
                                    {
                                        Globals.m_xIrcBot.SendChatMessage($"{sMapName} [{diff}] Link: https://osu.ppy.sh/s/{sFinal[1]}");
                                        m_sOldMapLink = $"{sMapName} [{diff}] Link: https://osu.ppy.sh/s/{sFinal[1]}";
                                    }
                                    bLinkSet = true;
                                }
                            }

                            // Lines from [TimingPoints] onward are never read.
                            if (lines.Contains("[TimingPoints]"))
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex?.ToString() ?? "");
            }
        }

        /// <summary>
        /// Builds two folder-name candidates from the song name. Both remove dots and turn * ~ &lt;
        /// &gt; / into '-'. The first turns ':' into '-', and the second removes ':'. For example,
        /// "A: B" gives "A- B" and "A B".
        /// </summary>
        private string[] _Replace(string sReplace1)
        {
            string sReplace2 = sReplace1;

            sReplace1 = sReplace1.Replace("*", "-");
            sReplace1 = sReplace1.Replace(".", "");
            sReplace1 = sReplace1.Replace(":", "-");
            sReplace1 = sReplace1.Replace("~", "-");
            sReplace1 = sReplace1.Replace("<", "-");
            sReplace1 = sReplace1.Replace(">", "-");
            sReplace1 = sReplace1.Replace("/", "-");

            sReplace2 = sReplace2.Replace("*", "-");
            sReplace2 = sReplace2.Replace(".", "");
            sReplace2 = sReplace2.Replace(":", "");
            sReplace2 = sReplace2.Replace("~", "-");
            sReplace2 = sReplace2.Replace("<", "-");
            sReplace2 = sReplace2.Replace(">", "-");
            sReplace2 = sReplace2.Replace("/", "-");

            return new string[] { sReplace1, sReplace2 };
        }

        /// <summary>
        /// Disposes the Msn only if _StartMSN created it.
        /// </summary>
        public void Dispose()
        {
            if (msn != null)
                msn.Dispose();
        }
    }
}
