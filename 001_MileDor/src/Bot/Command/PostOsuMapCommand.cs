/*
 * Answers the "!np" chat command by working out which osu! beatmap is playing and posting its
 * details and a link to chat. Execute chooses one of two lookups from configuration. One reads the
 * osu! process window title and a beatmap.txt file in the bot folder. The other reads the song and
 * difficulty strings held in Globals.m_sMsnSong and Globals.m_sMsnDiff. Both search the configured
 * songs folder for a matching directory, look there for a .osu file whose name holds the bracketed
 * difficulty, parse IDs and settings from its header and hand them to _PostMap; if no .osu file is
 * read, they post beatmap set links built from the leading digits of the matched folder names.
 */
using MileDor.Bot.Utils;
using MileDor.Osu;
using SyriNex.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Timers;

namespace MileDor.Bot.Command
{
    internal class PostOsuMapCommand : BotCommand
	{
		#region VARIABLES

		/// <summary>
		/// Main page whose log receives every entry written through _Log.
		/// </summary>
		MainPage m_xWindow;
		private string songName = "";
		/// <summary>
		/// Rewritten with a "Map: … Link: …" summary each time a map is posted.
		/// </summary>
		private string sPreviesMap;

		private bool onlyAnswerIfTrue;

		#endregion
		#region C_TOR

		/// <summary>
		/// Registers the "!np" trigger with the cooldown value m_iNpAwaitTime from the
		/// configuration.
		/// </summary>
		internal PostOsuMapCommand(MainPage xWindow) : base("!np", Globals.m_xConfigHandler.m_xConfig.m_iNpAwaitTime)
		{
			m_xWindow = xWindow;
		}

		#endregion
		#region INTERHERITANCE

		protected override void OnSetupParams(string[] parameters)
		{
			try
			{
				// With three or more parameters nothing is stored, so both fields keep the values
				// from an earlier call.
				if (parameters.Length > 2)
					return;
				if (parameters.Length > 0)
					songName = parameters[0];

				// bool.Parse accepts only "true" or "false", ignoring case; any other text throws,
				// and the catch below logs it after songName has already been updated.
				if (parameters.Length > 1)
					onlyAnswerIfTrue = bool.Parse(parameters[1]);
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                _Log("Error in !np", "The path is probably not right, means the foldername is not equals the file name.\nThis happens on some maps where the song/foldername was changed after the map was submitted.", ELogStatus.DEFAULT);
            }
		}

		internal override bool OnCheck()
		{
			try
			{
				// Requires at least one of the two !np modes, the command not cooling down, and a
				// song string that is not empty; a null song string passes this test, and the test
				// applies to the window-title mode too.
				return (Globals.m_xConfigHandler.m_xConfig.m_bNp || Globals.m_xConfigHandler.m_xConfig.m_bNpMSN) && bEnabled && (Globals.m_sMsnSong != "");
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                _Log("Error in !np", "The path is probably not right, means the foldername is not equals the file name.\nThis happens on some maps where the song/foldername was changed after the map was submitted.", ELogStatus.DEFAULT);
                return false;
			}
		}

		internal override bool Execute()
		{
			try
			{
				// m_bNp takes precedence, so when both flags are set only the window-title lookup
				// runs.
				if (Globals.m_xConfigHandler.m_xConfig.m_bNp)
				{
					_PostOsuMap();
				}
				else if (Globals.m_xConfigHandler.m_xConfig.m_bNpMSN && !Globals.m_xConfigHandler.m_xConfig.m_bNp)
				{
					_PostOsuMap_MSN();
				}

				// Counted on every run, even when the lookup only posted an error, because the
				// helpers catch their own exceptions.
				Globals.m_xBotLiveStatistics.m_iUsedNowPlaying++;

				// Cooldown applies only when a timer exists; with bEnabled false, OnCheck fails
				// until something sets it back.
				if (m_xEnableTimer != null)
				{
					bEnabled = false;

					startNpTimer();
				}
				return true;
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                _Log("Error in !np", "The path is probably not right, means the foldername is not equals the file name.\nThis happens on some maps where the song/foldername was changed after the map was submitted.", ELogStatus.DEFAULT);
                return false;
			}
		}
		#endregion
		#region METHOD
		/// <summary>
		/// Window-title lookup: the song and difficulty come from beatmap.txt, a folder under the
		/// songs path is matched by substring, and its .osu file decides between a full template
		/// post and a plain link reply.
		/// </summary>
		private void _PostOsuMap()
		{
			try
			{
				List<string> filenames = new List<string>();

				string[] songdata;
				string sSongWithoutDiff = "";
				string sWindowTitle = "";
				string sDiffInSong = "";
				string sBeatmapPath = "";
				string sSongPath = "";
				string sDiffFilePath = "";

				bool bIsDiffInSong = false;

				// Regex character class that matches a single '[', used to split "Song [Diff]"
				// into its song and difficulty parts.
				string sPattern = @"[[]";

				// Only the first process named "osu!" is inspected; if none is running the method
				// does nothing and sends no reply.
				Process[] processes = Process.GetProcessesByName("osu!");

				if (processes.Length > 0)
				{	
					sWindowTitle = processes[0].MainWindowTitle;
					_Log("Osu! Map", sWindowTitle, ELogStatus.DEFAULT);

					// A title of exactly "osu!" is treated as no song playing.
					if (sWindowTitle == "osu!")
					{
						Globals.m_xIrcBot.SendChatMessage("No Song is playing...");
						return;
					}


                    // Takes the text from two characters past the first '-', e.g. "a - b" gives
                    // "b"; without a '-', IndexOf gives -1 and the text starts at index 1. The
                    // result is only logged.
                    sSongWithoutDiff = sWindowTitle.Substring(sWindowTitle.IndexOf('-') + 2);
                    _Log("Osu! song", "Song: " + sSongWithoutDiff, ELogStatus.DEFAULT);

                    // Read relative to m_sBotPath, which must therefore end with a path separator;
                    // a missing file throws and the outer catch handles it.
                    var lastBeatmapSongName = File.ReadAllText(Globals.m_sBotPath + "beatmap.txt");

                    // For an empty file or "Selecting song..." the search is skipped, so filenames
                    // stays empty and the "can not find the map" reply is sent.
                    if (lastBeatmapSongName != "" && lastBeatmapSongName != "Selecting song...")
                    { 
                        // Example: "Artist - Title [Hard]" splits into "Artist - Title " and
                        // "Hard]"; trimming one character from each gives "Artist - Title" and
                        // "Hard", and the difficulty becomes "[Hard]". Text without '[' leaves a
                        // single element, so songdata[1] throws and the outer catch handles it.
                        songdata = Regex.Split(lastBeatmapSongName, sPattern);
                        songdata[1] = songdata[1].Substring(0, songdata[1].Length - 1);
                        sDiffInSong = songdata[1];
                        songdata[0] = songdata[0].Substring(0, songdata[0].Length - 1);
                        sSongPath = songdata[0];
                        sDiffInSong = "[" + sDiffInSong + "]";

                        string[] dir = Directory.GetDirectories(Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath);

                        foreach (var d in dir)
                        {
                            sBeatmapPath = d;
                            // Substring match on the full path; every matching folder adds its
                            // number to filenames, even when it lacks the difficulty file.
                            if (sBeatmapPath.Contains(sSongPath))
                            {
                                // Keeps the digits before the first non-digit in the folder name,
                                // e.g. "…\\12345 Artist - Title" gives "12345". A name that starts
                                // with a non-digit gives "".
                                string[] splitpath = Regex.Split(sBeatmapPath, @"\\");
                                string[] splitnumber = Regex.Split(splitpath[splitpath.Length - 1], @"\D+");
                                filenames.Add(splitnumber[0]);

                                foreach (var sOsuFile in Directory.GetFiles(d, "*.osu"))
                                {
                                    // The flag ends true only if a file matched, because the loop
                                    // breaks right after setting it.
                                    if (sOsuFile.Contains(sDiffInSong))
                                    {
                                        _Log("Osu! Filename", sOsuFile, ELogStatus.DEFAULT);
                                        sDiffFilePath = sOsuFile;
                                        bIsDiffInSong = true;
                                        break;
                                    }
                                    else
                                    {
                                        bIsDiffInSong = false;
                                    }
                                }

                                // Stops scanning folders as soon as a difficulty file is found, so
                                // only that folder's .osu file is used.
                                if (sDiffFilePath != "")
                                    break;
                            }
                        }
                    }

					string text = "";

                    if (bIsDiffInSong)
                    {
                        text = File.ReadAllText(sDiffFilePath);
                    }
                    else
                    {
                        text = "";
                    }

					OsuMapInfo xOsuMap = new OsuMapInfo();

					// ids[0] holds the BeatmapID and ids[1] the BeatmapSetID; either stays null if
					// its line is missing.
					string[] ids = new string[2];
					string line = "";
					// Splitting on ':' and taking index 1 gives the value, e.g. "BeatmapID:123456"
					// gives "123456"; a value containing another ':' is cut off there.
					const string pattern = @"[:]";

					// A quick check on the whole text decides whether the file is reopened and
					// scanned line by line.
					if (text.Contains("BeatmapID") || text.Contains("BeatmapSetID"))
					{
						using var r = new StreamReader(sDiffFilePath);
						while ((line = r.ReadLine()) != null)
						{
							// Each line is tested in this order and only its first matching branch
							// runs.
							if (line.StartsWith("BeatmapID"))
							{
								ids[0] = Regex.Split(line, pattern)[1];
							}
							else if (line.StartsWith("BeatmapSetID"))
							{
								ids[1] = Regex.Split(line, pattern)[1];
							}
							else if (line.Contains("HPDrainRate:"))
							{
								// HP, CS and OD values keep a trailing space and AR has none, e.g.
								// "HP:5 ".
								xOsuMap.sHP = "HP:" + Regex.Split(line, @"[:]")[1] + " ";
							}
							else if (line.Contains("CircleSize:"))
							{
								xOsuMap.sCS = "CS:" + Regex.Split(line, @"[:]")[1] + " ";
							}
							else if (line.Contains("OverallDifficulty:"))
							{
								xOsuMap.sOD = "OD:" + Regex.Split(line, @"[:]")[1] + " ";
							}
							else if (line.Contains("ApproachRate:"))
							{
								xOsuMap.sAR = "AR:" + Regex.Split(line, @"[:]")[1];
							}

							// Lines from the [TimingPoints] section header onward are never
							// parsed.
							if (line.StartsWith("[TimingPoints]"))
							{
								break;
							}
						}

						_Log("Osu! !np Link", "https://osu.ppy.sh/b/" + ids[0], ELogStatus.DEFAULT);
						
						// Posts "Song [Diff]" through the configured template.
						if(sDiffInSong != "")
							_PostMap(sSongPath + " " + sDiffInSong, xOsuMap, ids);
						else if (sDiffInSong == "")
							_PostMap(sSongPath, xOsuMap, ids);

						sPreviesMap = "Map: " + sSongPath + " Link: " + ids;
					}
					else
					{
						string sMsg = "Link: ";

                        if(filenames.Count > 1)
						{
							foreach (var name in filenames)
							{
								sMsg += "https://osu.ppy.sh/s/" + name + " , ";
							}
							sMsg += " no specific map was selected";
						}
						else if (filenames.Count != 0)
						{
							sMsg += "https://osu.ppy.sh/s/" + filenames[0];
						}
						else
						{
							_Log("Error", "Could not find the beatmap.", ELogStatus.ERROR);
							Globals.m_xIrcBot.SendChatMessage("Sry can not find the map");
							return;
						}

                        // Mentions the triggering user with "@" in front of their id.
                        Globals.m_xIrcBot.SendChatMessage("@" + m_sUserId + " " + sMsg + " .");
                    }
				}
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
				_Log("Error", "Something went wrong while getting the Osu! map", ELogStatus.ERROR);
			}
		}

		/// <summary>
		/// Lookup from the song string in Globals.m_sMsnSong and the difficulty in
		/// Globals.m_sMsnDiff, using the same folder matching and .osu parsing as the window-title
		/// lookup; link style follows m_bNewOsuWebsite.
		/// </summary>
		private void _PostOsuMap_MSN()
		{
			try
			{
				List<string> filenames = new List<string>();
				string[] songdata;
				string sPath = "";

				string sWindowTitle = "";
				string sSong;

				const string pattern = @"[-]";

				bool bIsDiffInSong = false;

				// "-" and null both mean nothing is playing and lead to the reply in the else
				// branch.
				if (Globals.m_sMsnSong != "-" && Globals.m_sMsnSong != null)
				{
					sSong = Globals.m_sMsnSong;
                    // Splits on every '-' and rebuilds "A - B" from the first two pieces, e.g.
                    // "Artist - Title" gives "Artist " and " Title", which become "Artist -
                    // Title". A string without '-' makes songdata[1] throw, and the outer catch
                    // handles it.
                    songdata = Regex.Split(sSong, pattern);
					songdata[1] = songdata[1].Substring(1);
					songdata[0] = songdata[0].Substring(0, songdata[0].Length - 1);
					sWindowTitle = songdata[0] + " - " + songdata[1];

					string[] dir = Directory.GetDirectories(Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath);

					// Without a difficulty, only set numbers are collected. Folders are first
					// matched by the full song string, then, if none matched, by both the rebuilt
					// title and the folder-safe form of the name.
					if(Globals.m_sMsnDiff == "")
					{  
						for (int count = 0; count < dir.Length; count++)
						{
							if(dir[count].Contains(sSong))
                            {
                                string[] splitpath = Regex.Split(dir[count], @"\\");
                                string[] splitnumber = Regex.Split(splitpath[splitpath.Length - 1], @"\D+");
                                filenames.Add(splitnumber[0]);
                            }
						}

                        if (filenames.Count == 0)
                        {
                            string sCrappySongFolderName = _ConvertSongToSongFolderName(sSong);

                            for (int sccount = 0; sccount < dir.Length; sccount++)
                            {
                                if (dir[sccount].Contains(sWindowTitle) && dir[sccount].Contains(sCrappySongFolderName))
                                {
                                    string[] splitpath = Regex.Split(dir[sccount], @"\\");
                                    string[] splitnumber = Regex.Split(splitpath[splitpath.Length - 1], @"\D+");

                                    filenames.Add(splitnumber[0]);
                                }
                            }
                        }
					}
					else
					{
						// With a difficulty, folders containing the rebuilt title are searched for
						// a .osu file named with "[Diff]", stopping at the first folder that has
						// one.
						for (int count = 0; count < dir.Length; count++)
						{
							if (dir[count].Contains(sWindowTitle))
							{
								string[] splitpath = Regex.Split(dir[count], @"\\");
								string[] splitnumber = Regex.Split(splitpath[splitpath.Length - 1], @"\D+");

								filenames.Add(splitnumber[0]);

								foreach (var sOsuFile in Directory.GetFiles(dir[count], "*.osu"))
								{
									if (sOsuFile.Contains("[" + Globals.m_sMsnDiff + "]"))
									{
										sPath = sOsuFile;
										bIsDiffInSong = true;
										break;
									}
									else
									{
										bIsDiffInSong = false;
									}
								}

								if (sPath != "")
									break;
							}
						}
					}

					string text = "";

					if (bIsDiffInSong)
					{
						text = File.ReadAllText(sPath);
					}
					// Second pass when no file was read, e.g. because the difficulty was empty or
					// no folder matched. It matches the folder-safe song name, adds only set
					// numbers not already listed, and searches for the difficulty file again.
					if (text == "")
					{
						for (int count = 0; count < dir.Length; count++)
						{
                            string sCrappySongFolderName = _ConvertSongToSongFolderName(sSong);

                            if (dir[count].Contains(sCrappySongFolderName))
                            {
                                string[] splitpath = Regex.Split(dir[count], @"\\");
								string[] splitnumber = Regex.Split(splitpath[splitpath.Length - 1], @"\D+");

								if (!filenames.Contains(splitnumber[0]))
									filenames.Add(splitnumber[0]);

								foreach (var sOsuFile in Directory.GetFiles(dir[count], "*.osu"))
								{
									if (sOsuFile.Contains("[" + Globals.m_sMsnDiff + "]"))
                                    {
                                        sPath = sOsuFile;
										bIsDiffInSong = true;
										break;
									}
									else
									{
										bIsDiffInSong = false;
									}
								}

								if (sPath != "")
									break;
							}
						}
						if (bIsDiffInSong)
						{
							text = File.ReadAllText(sPath);
						}
						else
						{
							text = "";
						}
					}



					OsuMapInfo xOsuMap = new OsuMapInfo();

					string[] ids = new string[2];
					string line = "";
					const string yml_pattern = @"[:]";

					// Same header scan as the window-title lookup, with the creator name read as
					// well.
					if (text.Contains("BeatmapID") || text.Contains("BeatmapSetID"))
					{
						using var r = new StreamReader(sPath);
						while ((line = r.ReadLine()) != null)
						{
                            if (line.StartsWith("BeatmapID:"))
                            {
                                ids[0] = Regex.Split(line, yml_pattern)[1];
                            }
                            else if (line.StartsWith("BeatmapSetID:"))
                            {
                                ids[1] = Regex.Split(line, yml_pattern)[1];
                            }
                            else if (line.Contains("HPDrainRate:"))
							{
								xOsuMap.sHP = "HP:" + Regex.Split(line, @"[:]")[1] + " ";
							}
							else if (line.Contains("CircleSize:"))
							{
								xOsuMap.sCS = "CS:" + Regex.Split(line, @"[:]")[1] + " ";
							}
							else if (line.Contains("OverallDifficulty:"))
							{
								xOsuMap.sOD = "OD:" + Regex.Split(line, @"[:]")[1] + " ";
							}
							else if (line.Contains("ApproachRate:"))
							{
								xOsuMap.sAR = "AR:" + Regex.Split(line, @"[:]")[1];
							}
							else if (line.Contains("Creator:"))
							{
								xOsuMap.sCreator = Regex.Split(line, @"[:]")[1];
							}

							if (line.StartsWith("[TimingPoints]"))
							{
								break;
							}
						}

						// " by creator" is appended to the log entry only when the creator value
						// is not blank.
						_Log("Osu! !np Link", sWindowTitle + (string.IsNullOrWhiteSpace(xOsuMap.sCreator) ? "" : " by " + xOsuMap.sCreator) + "\r\nhttps://osu.ppy.sh/b/" + ids[0], ELogStatus.DEFAULT);

						// The bracketed difficulty is added to the map name only when one is
						// known.
						if (Globals.m_sMsnDiff != "")
							_PostMap(sSong + " [" + Globals.m_sMsnDiff + "]", xOsuMap, ids);
						else
							_PostMap(sSong, xOsuMap, ids);
					}
					else
					{
						// Fallback reply that starts with the song string; links use beatmapsets/
						// or s/ according to m_bNewOsuWebsite.
						string sMsg = sSong + ", Link: ";
                        if (filenames.Count > 1)
                        {
                            if (Globals.m_xConfigHandler.m_xConfig.m_bNewOsuWebsite)
                            {
                                foreach (var name in filenames)
                                {
                                    sMsg += "https://osu.ppy.sh/beatmapsets/" + name + " , ";
                                }
                            }
                            else
                            {
                                foreach (var name in filenames)
                                {
                                    sMsg += "https://osu.ppy.sh/s/" + name + " , ";
                                }
                            }
                            sMsg += " no specific map was selected";
                        }
                        else if (filenames.Count != 0)
                        {
							if (Globals.m_xConfigHandler.m_xConfig.m_bNewOsuWebsite)
							{
								sMsg += "https://osu.ppy.sh/beatmapsets/" + filenames[0];
							}
							else
							{
								sMsg += "https://osu.ppy.sh/s/" + filenames[0];
							}
						}
						else
						{
							_Log("Error", "Could not find the beatmap.", ELogStatus.ERROR);
							Globals.m_xIrcBot.SendChatMessage("Sry can not find the map");
							return;
						}

						Globals.m_xIrcBot.SendChatMessage("@" + m_sUserId + " " + sMsg + " .");
					}
				}
				else
				{
					Globals.m_xIrcBot.SendChatMessage("No Song is playing...");
				}
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
				_Log("Error", "Something went wrong while getting the Osu! map", ELogStatus.ERROR);
			}

		}

		private void _PostMap(string sMapName, OsuMapInfo xOsuMap, string[] asID)
		{
			try
			{
				string sHelpText = Globals.m_xConfigHandler.m_xConfig.m_sNpText;

				if (sHelpText.Contains("{user}"))
				{
					sHelpText = sHelpText.Replace("{user}", m_sUserId);
				}

				if (sHelpText.Contains("{map}"))
				{
					sHelpText = sHelpText.Replace("{map}", sMapName);
				}

				if (sHelpText.Contains("{AR}"))
				{
					sHelpText = sHelpText.Replace("{AR}", xOsuMap.sAR);
				}

				if (sHelpText.Contains("{OD}"))
				{
					sHelpText = sHelpText.Replace("{OD}", xOsuMap.sOD);
				}

				if (sHelpText.Contains("{CS}"))
				{
					sHelpText = sHelpText.Replace("{CS}", xOsuMap.sCS);
				}

				if (sHelpText.Contains("{HP}"))
				{
					sHelpText = sHelpText.Replace("{HP}", xOsuMap.sHP);
				}

				// New site: with a beatmap id, the link points to that difficulty inside the set;
				// without one, it ends at "#osu". Old site: /b/ with the beatmap id, otherwise /s/
				// with the set id.
				if (Globals.m_xConfigHandler.m_xConfig.m_bNewOsuWebsite)
				{
					if (asID[0] != null)
					{
						if (sHelpText.Contains("{link}"))
						{
							sHelpText = sHelpText.Replace("{link}", "https://osu.ppy.sh/beatmapsets/" + asID[1] + "#osu/" + asID[0]);
						}
						sPreviesMap = "Map: " + sMapName + " Link: " + "https://osu.ppy.sh/beatmapsets/" + asID[1] + "#osu/" + asID[0];
					}
					else
					{
						if (sHelpText.Contains("{link}"))
						{
							sHelpText = sHelpText.Replace("{link}", "https://osu.ppy.sh/beatmapsets/" + asID[1] + "#osu");
						}
						sPreviesMap = "Map: " + sMapName + " Link: " + "https://osu.ppy.sh/beatmapsets/" + asID[1] + "#osu";
					}
				}
				else
				{
					if (asID[0] != null)
					{
						if (sHelpText.Contains("{link}"))
						{
							sHelpText = sHelpText.Replace("{link}", "https://osu.ppy.sh/b/" + asID[0]);
						}
						sPreviesMap = "Map: " + sMapName + " Link: " + "https://osu.ppy.sh/b/" + asID[0];
					}
					else
					{
						if (sHelpText.Contains("{link}"))
						{
							sHelpText = sHelpText.Replace("{link}", "https://osu.ppy.sh/s/" + asID[1]);
						}
						sPreviesMap = "Map: " + sMapName + " Link: " + "https://osu.ppy.sh/s/" + asID[1];
					}
				}

				// Trim removes whitespace left at either end of the filled text.
				Globals.m_xIrcBot.SendChatMessage(sHelpText.Trim());

			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
				_Log("Error", "Something went wrong while posting the Osu! map", ELogStatus.ERROR);
			}
		}

		/// <summary>
		/// Makes a song name comparable with folder names: '*', ':', '~', '&lt;', '&gt;' and '/'
		/// become '-', and '.', '?' and '!' are removed. Example: "Mr. Who?" gives "Mr Who". If a
		/// step throws, the text converted so far is returned.
		/// </summary>
		private string _ConvertSongToSongFolderName(string toReplace)
		{
			try
			{
				if (toReplace.Contains("*"))
				{
					Regex r = new Regex("[*]");
					toReplace = r.Replace(toReplace, "-");
				}

				if (toReplace.Contains("."))
				{
					Regex r = new Regex("[.]");
					toReplace = r.Replace(toReplace, "");
				}

				if (toReplace.Contains(":"))
				{
					Regex r = new Regex("[:]");
					toReplace = r.Replace(toReplace, "-");
				}

				if (toReplace.Contains("~"))
				{
					Regex r = new Regex("[~]");
					toReplace = r.Replace(toReplace, "-");
				}

				if (toReplace.Contains("<"))
				{
					Regex r = new Regex("[<]");
					toReplace = r.Replace(toReplace, "-");
				}

				if (toReplace.Contains(">"))
				{
					Regex r = new Regex("[>]");
					toReplace = r.Replace(toReplace, "-");
				}

				if (toReplace.Contains("/"))
				{
					Regex r = new Regex("[/]");
					toReplace = r.Replace(toReplace, "-");
				}

				if (toReplace.Contains("?"))
				{
					Regex r = new Regex("[?]");
					toReplace = r.Replace(toReplace, "");
				}

				if (toReplace.Contains("!"))
				{
					Regex r = new Regex("[!]");
					toReplace = r.Replace(toReplace, "");
				}
			}
			catch(Exception ex)
			{
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                _Log("Error", "Something went wrong while converting the Osu! map name", ELogStatus.ERROR);
            }

			return toReplace;
		}

		/// <summary>
		/// Starts the cooldown timer if there is one; a failure is logged instead of thrown.
		/// </summary>
		private void startNpTimer()
		{
			try
			{
				if (m_xEnableTimer != null)
					m_xEnableTimer.Start();
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
				_Log("Error", "Could'nt start the !np cooldown", ELogStatus.ERROR);
			}
		}

		/// <summary>
		/// Writes to the main page log with a final argument of false; any error is recorded
		/// globally and never rethrown, so a failed log write cannot stop a command.
		/// </summary>
		private void _Log(string sName, string sDescription, ELogStatus eLogStatus = ELogStatus.DEFAULT)
		{
			try
			{
				m_xWindow.m_xMainPage.Log.AddEntry(sName, sDescription, eLogStatus, false);
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				Globals.m_xExceptionManager.AddException(System.Reflection.MethodBase.GetCurrentMethod(), ex);
			}
		}
		#endregion
	}

}
