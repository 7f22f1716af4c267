/*
 * Loads, migrates and saves the bot's settings file configs.cfg in the bot folder, and reads a
 * separate privileges file into a global list. CheckConfig reads the file: a second line starting
 * with "Ver." selects a version, and version 2 is parsed as JSON into m_xConfig and then pushed
 * into the main and settings pages on the UI dispatcher. Any other file is treated as the old
 * block format, parsed line by line into a ConfigV1, backed up, converted into a ConfigV2 and
 * written back through SaveSettings, so the next start takes the JSON path. m_xConfig is the
 * shared current settings object; SaveSettings serializes it and the page setters read it. Many
 * methods catch their own errors, record them with the global log and exception handlers and
 * report on the main page log rather than throwing.
 */
using MileDor.Bot.Twitch;
using SyriNex;
using SyriNex.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace MileDor.Bot.Utils.Config
{
    class ConfigHandler
    {
        /// <summary>
        /// Raised by _LogEvent with progress text such as "Found Config V1" or "Loading config...";
        /// each handler receives that string.
        /// </summary>
        internal event EventHandler.StringEvent Log;

        /// <summary>
        /// Current V2 settings; it stays null until CheckConfig has deserialized or converted a
        /// config, and it is replaced as a whole by each load.
        /// </summary>
        internal ConfigV2 m_xConfig;
        /// <summary>
        /// Typed MainPage, but used as the window: its Dispatcher marshals UI work, and it exposes
        /// the main page, the settings page and the media player.
        /// </summary>
        private MainPage m_xMainWindow;
        /// <summary>
        /// Addon colour settings, rebuilt from scratch by _CheckCLSET while a V1 file is parsed, or
        /// created empty on first use by GetAddonConfig.
        /// </summary>
        private AddonConfigV1 m_xAddonConfigV1;

        /// <summary>
        /// Only stores the window; nothing is read from disk until CheckConfig is called.
        /// </summary>
        public ConfigHandler(MainPage xMainWindow)
        {
            try
            {
                m_xMainWindow = xMainWindow;
            }
            catch(Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        /// <summary>
        /// Entry point for loading. A file whose second line is "Ver.2" goes to _CheckConfig; a
        /// file with fewer than two lines, or whose second line is a V1 block name or brace, goes
        /// straight to conversion. A missing file makes ReadAllLines throw, which the catch turns
        /// into a generic error in the main page log.
        /// </summary>
        public void CheckConfig()
        {
            try
            {
                var asConfig = File.ReadAllLines(Globals.m_sBotPath + "configs.cfg", System.Text.Encoding.UTF8);
                // The Count() > 1 test guarantees that asConfig[1] exists before it is inspected.
                if(asConfig.Count() > 1 && asConfig[1].StartsWith("Ver."))
                {
                    _CheckConfig(asConfig);
                }
                else
                {
                    ConvertV1ToV2(asConfig);
                }
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                _LogMainWindow("Error", "Something went wrong while loading the bot", ELogStatus.ERROR);
            }
        }

        private bool _CheckConfig(string[] asConfig)
        {
            try
            {
                // Split with a limit of 2 keeps everything after the first dot: "Ver.2" gives "2"
                // and the version 2. A non-numeric suffix leaves TryParse at 0, which falls to the
                // default branch.
                Int32.TryParse(asConfig[1].Split(".", 2)[1], out int iVersion);
                switch(iVersion)
                {
                    // An explicit version 1 marker is converted exactly like an unmarked file.
                    case 1:
                        ConvertV1ToV2(asConfig);
                        break;
                    case 2:
                        _LogEvent("Found Config V2");

                        // Works out how many header lines precede the JSON. With the layout
                        // SaveSettings writes, an envState line at index 2 puts the JSON at index
                        // 3; without it the JSON starts at index 2.
                        if(asConfig[2].StartsWith("envState"))
                        {
                            // The remaining lines are joined with no separator, so a JSON body
                            // spread over several lines is still handed over as one text.
                            if(!CheckConfigV2(String.Join("", asConfig.Skip(3))))
                            {
                                // CheckConfigV2 has already reported the failure on the main page,
                                // so only the result is passed up.
                                return false;
                            }
                        }
                        else if(asConfig[1].StartsWith("Ver."))
                        {
                            // Skips the branch line and the version line.
                            if(!CheckConfigV2(String.Join("", asConfig.Skip(2))))
                            {
                                return false;
                            }
                        }
                        else if(asConfig[0].StartsWith("["))
                        {
                            // Only a branch header precedes the JSON in this layout.
                            if(!CheckConfigV2(String.Join("", asConfig.Skip(1))))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // No header line is recognised, so the whole file is parsed as JSON.
                            if(!CheckConfigV2(String.Join("", asConfig)))
                            {
                                return false;
                            }
                        }
                            
                        break;
                    default:
                        // Any other number, including the 0 left by an unparsable version, is
                        // treated as an old file and converted.
                        ConvertV1ToV2(asConfig);
                        break;
                }
                return true;
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // Rethrown to CheckConfig, whose catch logs the generic loading error.
                throw;
            }
        }

        /// <summary>
        /// Rewrites the whole settings file from m_xConfig. The layout is the "[branch]" line,
        /// "Ver.2", an optional envState line and the serialized JSON on one line, which is the
        /// layout _CheckConfig expects.
        /// </summary>
        internal void SaveSettings()
        {
            try
            {
                // Dispatcher.Invoke is synchronous, so the file has been written when this method
                // returns, and the work runs on the same thread as the other dispatcher calls that
                // assign or edit m_xConfig.
                m_xMainWindow.Dispatcher.Invoke(() =>
                {
                    // Carries any existing envState line over from the current file; it is null
                    // when the file is missing or has no such line.
                    string sEnvState = File.Exists(Globals.m_sBotPath + "configs.cfg") ? File.ReadLines(Globals.m_sBotPath + "configs.cfg").FirstOrDefault(sLine => sLine.StartsWith("envState:")) : null;
                    // The Where filter drops the null envState entry, so without one no blank line
                    // is written and the JSON lands at index 2, as _CheckConfig assumes.
                    File.WriteAllLines(Globals.m_sBotPath + "configs.cfg", new string[] { "[" + Globals.m_xBotInfo.GetBranch().ToString() + "]", "Ver.2", sEnvState, JsonConvert.SerializeObject(m_xConfig) }.Where(sLine => sLine != null), System.Text.Encoding.UTF8);
                });
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                _LogMainWindow("Error", "Something went wrong while loading the bot", ELogStatus.ERROR);
            }
        }

        /// <summary>
        /// Rewrites only the branch header, keeping every other line as it is. An empty file makes
        /// asConfig[0] throw, and the catch only logs it.
        /// </summary>
        internal void SaveBranch()
        {
            try
            {
                List<string> asConfig = File.ReadAllLines(Globals.m_sBotPath + "configs.cfg").ToList();
                // A first line starting with "[" is taken to be the branch header and replaced;
                // otherwise a header is inserted, which moves every existing line down by one.
                if(asConfig[0].StartsWith("["))
                {
                    asConfig[0] = "[" + Globals.m_xBotInfo.GetBranch().ToString() + "]";
                }
                else
                {
                    asConfig.Insert(0, "[" + Globals.m_xBotInfo.GetBranch().ToString() + "]");
                }
                File.WriteAllLines(Globals.m_sBotPath + "configs.cfg", asConfig);
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                _LogMainWindow("Error", "Something went wrong while loading the bot", ELogStatus.ERROR);
            }
        }

        /// <summary>
        /// Parses V1 command lines into Command objects and adds them to xConfig. A line is "!"
        /// plus an optional "[/Type\]" prefix; Timer lines then carry "[interval]", and every line
        /// ends in "name;text".
        /// </summary>
        internal void CheckCommands(List<string> configsContent, ref ConfigV1 xConfig)
        {
            // Iterates over a copy, so the caller's list may change without disturbing the loop.
            foreach(string sLine in new List<string>(configsContent))
            {
                try
                {
                    // Drops the leading "!". Example: "![/Timer\][60]hello;Hi all" becomes
                    // "[/Timer\][60]hello;Hi all".
                    string sCommand = sLine.Substring(1, sLine.Length - 1);
                    MileDor.Bot.Command.EFeatureType eFeatureType;
                    if(sCommand.StartsWith("[/"))
                    {
                        // For the example, iTypeStart is 2 and iTypeEnd, the index of the
                        // backslash-bracket pair, is 7, so sType is "Timer" and sCommand continues
                        // at index 9 with "[60]hello;Hi all".
                        int iTypeStart = sCommand.IndexOf("[/") + "[/".Length;
                        int iTypeEnd = sCommand.IndexOf("\\]");
                        string sType = sCommand.Substring(iTypeStart, iTypeEnd - iTypeStart);
                        // Enum.Parse is case-sensitive and throws on an unknown name; the per-line
                        // catch then skips only this command.
                        eFeatureType = (MileDor.Bot.Command.EFeatureType)Enum.Parse(typeof(MileDor.Bot.Command.EFeatureType), sType);
                        sCommand = sCommand.Substring(iTypeEnd + "\\]".Length);
                    }
                    else
                    {
                        // Lines without a type prefix are plain respond commands.
                        eFeatureType = MileDor.Bot.Command.EFeatureType.Respond;
                    }
                    if(eFeatureType == MileDor.Bot.Command.EFeatureType.Timer)
                    {
                        // For "[60]hello;Hi all" the interval start is 1 and the end is 3, giving
                        // "60" and leaving "hello;Hi all".
                        int iIntervalStart = sCommand.IndexOf("[") + "[".Length;
                        int iIntervalEnd = sCommand.IndexOf("]");
                        string sInterval = sCommand.Substring(iIntervalStart, iIntervalEnd - iIntervalStart);
                        sCommand = sCommand.Substring(iIntervalEnd + "]".Length);
                        // The split limit of 2 cuts only at the first semicolon, so "hello;Hi all"
                        // gives the name "hello" and the text "Hi all", and later semicolons stay
                        // in the text.
                        string[] asParts = sCommand.Split(new string[]
                        {
                    ";"
                        }, 2, StringSplitOptions.None);
                        // A line without ";" leaves a single part, so asParts[1] throws; a
                        // non-numeric interval makes Convert.ToInt32 throw. Either way the catch
                        // below skips the line.
                        MileDor.Bot.Command.Command xCommand = new MileDor.Bot.Command.Command(eFeatureType, asParts[0], asParts[1], Convert.ToInt32(sInterval));
                        xConfig.m_lxCommands.Add(xCommand);
                    }
                    else
                    {
                        string[] asParts = sCommand.Split(new string[]
                        {
                    ";"
                        }, 2, StringSplitOptions.None);
                        // Same name and text split as for timers, but built without an interval.
                        MileDor.Bot.Command.Command xCommand = new MileDor.Bot.Command.Command(eFeatureType, asParts[0], asParts[1]);
                        xConfig.m_lxCommands.Add(xCommand);
                    }
                }
                catch(Exception ex)
                {
                    // Because the catch sits inside the loop, one malformed command is logged and
                    // the remaining lines are still parsed.
                    Globals.m_xLogHandler.LogError(ex.ToString());
                    Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                }
            }
        }

        /// <summary>
        /// Reads Privileges.txt into Globals.m_lxPrivileged. Trimmed lines are concatenated into a
        /// buffer until a line reading exactly "&lt;/Priviliged&gt;"; the buffer is then searched
        /// for the Username, Add, Del and Edit tags. If the file is absent, the method returns and
        /// leaves the list unchanged.
        /// </summary>
        internal void CheckPriviliged()
        {
            try
            {
                if(!File.Exists(Globals.m_sBotPath + "Privileges.txt"))
                    return;

                string[] content = File.ReadAllLines(Globals.m_sBotPath + "Privileges.txt", Encoding.UTF8);
                string resultString = "";
                foreach(string x in content)
                {
                    resultString += x.Trim();
                    // The raw, untrimmed line is compared here, so the closing tag only ends a
                    // block when it stands alone on its line with no surrounding spaces.
                    if (x == "</Priviliged>")
                    {
                        string sUsername = "";
                        if (resultString.Contains("<Username>"))
                        {
                            var timeStartIndex = resultString.IndexOf("<Username>");
                            var timeEndIndex = resultString.LastIndexOf("</Username>");
                            var countLength = resultString.Count();
                            // The text between the first opening tag and the last closing tag is
                            // taken. Example: for the buffer
                            // "<Priviliged><Username>abc</Username>", the start is 12 and the end
                            // is 25, so the length is 25 - 12 - 10 = 3, which gives "abc".
                            sUsername = resultString.Substring(timeStartIndex + "<Username>".Length, (timeEndIndex - timeStartIndex) - "<Username>".Length);
                        }
                        else
                            throw new Exception("Not a valid Profil!");

                        bool bAdd;
                        if (resultString.Contains("<Add>"))
                        {
                            var timeStartIndex = resultString.IndexOf("<Add>");
                            var timeEndIndex = resultString.LastIndexOf("</Add>");
                            var countLength = resultString.Count();
                            // Only the exact text "Yes" grants the right; any other value,
                            // including "yes", gives false.
                            bAdd = (resultString.Substring(timeStartIndex + "<Add>".Length, (timeEndIndex - timeStartIndex) - "<Add>".Length) == "Yes");
                        }
                        else
                            throw new Exception("Not a valid Profil!");

                        bool bDel;
                        if (resultString.Contains("<Del>"))
                        {
                            var timeStartIndex = resultString.IndexOf("<Del>");
                            var timeEndIndex = resultString.LastIndexOf("</Del>");
                            var countLength = resultString.Count();
                            bDel = (resultString.Substring(timeStartIndex + "<Del>".Length, (timeEndIndex - timeStartIndex) - "<Del>".Length) == "Yes");
                        }
                        else
                            throw new Exception("Not a valid Profil!");

                        bool bEdit;
                        if (resultString.Contains("<Edit>"))
                        {
                            var timeStartIndex = resultString.IndexOf("<Edit>");
                            var timeEndIndex = resultString.LastIndexOf("</Edit>");
                            var countLength = resultString.Count();
                            bEdit = (resultString.Substring(timeStartIndex + "<Edit>".Length, (timeEndIndex - timeStartIndex) - "<Edit>".Length) == "Yes");
                        }
                        else
                            throw new Exception("Not a valid Profil!");

                        // Usernames are compared case-sensitively. For a duplicate, the first
                        // profile is kept, the user is warned and the later block is dropped.
                        if (Globals.m_lxPrivileged.Any(xProfil => xProfil.sUsername == sUsername))
                        {
                            ShowMessageBox("The User " + sUsername + " is already added to the priviliged users, please check both entries and merge them! The first one will be saved the second will not be used", MessageboxStyle.Ok);
                            // The buffer is reset in both branches, so the next block starts
                            // empty.
                            resultString = "";
                        }
                        else
                        {
                            Globals.m_lxPrivileged.Add(new PrivilegedProfil(sUsername, bAdd, bDel, bEdit));
                            resultString = "";
                        }
                    }
                }
                // Reverses the entire global list in place, including entries added before this
                // call, so the last profile read from the file ends up first.
                Globals.m_lxPrivileged.Reverse();
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // Wraps the failure and rethrows it, so the caller must handle a bad privileges
                // file.
                throw new Exception("Something went wrong while checking the privileges!", e);
            }
        }

        /// <summary>
        /// Returns the addon config built by _CheckCLSET when a V1 file was parsed; otherwise it
        /// creates an empty one on first use and keeps it.
        /// </summary>
        internal AddonConfigV1 GetAddonConfig()
        {
            try
            {
                return m_xAddonConfigV1 ??= new AddonConfigV1();
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                _LogMainWindow("Error", "Couldnt get the addon config", ELogStatus.ERROR);
                // On failure a fresh instance replaces the field, so callers still get a usable
                // object.
                return m_xAddonConfigV1 = new();
            }
        }

        /// <summary>
        /// Migrates an old file. It parses the V1 blocks, copies configs.cfg to Backup\configs.cfg,
        /// overwriting any earlier backup, and converts. On failure it copies the backup back and
        /// ends the process; on success it stores the result in m_xConfig and saves it in V2
        /// format.
        /// </summary>
        private bool ConvertV1ToV2(string[] asConfig)
        {
            try
            {
                _LogEvent("Found Config V1");
                var configV1 = CheckConfigV1(asConfig);
                ConfigV2 configV2 = new ConfigV2();
                _LogEvent("Attempt to convert...");
                if(!Directory.Exists(Globals.m_sBotPath + "Backup\\"))
                    Directory.CreateDirectory(Globals.m_sBotPath + "Backup\\");
                // The backup is taken before ConvertConfig runs, so the file can be restored if
                // conversion fails.
                File.Copy(Globals.m_sBotPath + "configs.cfg", Globals.m_sBotPath + "Backup\\configs.cfg", true);
                bool bReturn = configV1.ConvertConfig(configV1, ref configV2);
                if(!bReturn)
                {
                    _LogEvent("Conversion failed reverting changes");
                    File.Copy(Globals.m_sBotPath + "Backup\\configs.cfg", Globals.m_sBotPath + "configs.cfg", true);
                    ShowMessageBox("The bot will close now please restart it and let the bot attempt a new the conversion, if that fails please delete your config and create a new one and save your old one somewhere else so that you can recover your commands", MessageboxStyle.Ok);
                    // Ends the process with exit code 0, so the lines below only run after a
                    // successful conversion.
                    System.Environment.Exit(0);
                }
                else
                {
                    _LogEvent("Conversion successful");
                }

                // Must be assigned before SaveSettings, which serializes m_xConfig; afterwards the
                // file carries "Ver.2" and the next CheckConfig takes the JSON path.
                m_xConfig = configV2;
                SaveSettings();

                return true;
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // Exceptions, for example from parsing or copying, are logged and reported to the
                // caller as false.
                return false;
            }
        }

        #region ConfigChecker V1
        /// <summary>
        /// Searches the contents of configs.cfg for certain saves and calls the respective
        /// check functions for that save.
        /// </summary>
        /// <param name="asConfig">the content of the configs.cfg</param>
        private ConfigV1 CheckConfigV1(string[] asConfig)
        {
            // Returned even when parsing fails part way, so the caller receives whatever blocks
            // were read before the error.
            ConfigV1 configV1 = new ConfigV1();
            try
            {
                _LogEvent("Loading config...");
                for(int i = 0; i < asConfig.Count(); i++)
                {
                    // Each line starts with an empty list, so a block's content never mixes with
                    // the previous block's.
                    List<string> configContent = new List<string>();

                    // A block is its name on a line of its own, a line containing "{", its
                    // entries, and a line that is exactly "}". Example: "WhiteList", "{",
                    // "!someuser", "}" yields one entry.
                    if (asConfig[i] == "WhiteList")
                    {
                        // Moves to the line expected to hold the opening brace. If there is no
                        // brace, nothing is collected and the for loop's own increment steps past
                        // that line.
                        ++i;
                        if(asConfig[i].Contains("{"))
                        {
                            ++i;
                            // A missing closing brace runs the index past the end of the array;
                            // the catch then shows the error box and the partial config is
                            // returned.
                            while(asConfig[i] != "}")
                            {
                                // Only lines starting with "!" count as entries; other lines
                                // inside the block are ignored.
                                if (asConfig[i].StartsWith("!"))
                                    configContent.Add(asConfig[i]);

                                // When the loop stops, i points at the "}" line, and the for
                                // loop's increment then moves past it.
                                ++i;
                            }
                        }

                        if(configContent != null && configContent.Count > 0)
                        {
                            // Empty blocks call no sub-checker, so their ConfigV1 fields keep
                            // their defaults.
                            _CheckWhiteList(configContent, ref configV1);
                        }
                    }

                    else if (asConfig[i] == "commands")
                    {
                        ++i;
                        if (asConfig[i].Contains("{"))
                        {
                            ++i;
                            while (asConfig[i] != "}")
                            {
                                if (asConfig[i].StartsWith("!"))
                                    configContent.Add(asConfig[i]);

                                ++i;
                            }
                        }

                        if (configContent != null && configContent.Count > 0)
                        {
                            // Commands use the same block layout; each entry is parsed by
                            // CheckCommands.
                            CheckCommands(configContent, ref configV1);
                        }
                    }

                    else if (asConfig[i] == "configDirect")
                    {
                        ++i;
                        if (asConfig[i].Contains("{"))
                        {
                            ++i;
                            while (asConfig[i] != "}")
                            {
                                if (asConfig[i].StartsWith("!"))
                                    configContent.Add(asConfig[i]);

                                ++i;
                            }
                        }

                        if (configContent != null && configContent.Count > 0)
                        {
                            // The osu directory is read from this block; _CheckMediaDirectory
                            // compares against that value, so it only takes effect when this block
                            // comes before "mediaDirect" in the file.
                            _CheckOsuDirectory(configContent, ref configV1);
                        }
                    }

                    else if(asConfig[i] == "cco")
                    {
                        ++i;
                        if (asConfig[i].Contains("{"))
                        {
                            ++i;
                            while (asConfig[i] != "}")
                            {
                                if (asConfig[i].StartsWith("!"))
                                    configContent.Add(asConfig[i]);

                                ++i;
                            }
                        }

                        if (configContent != null && configContent.Count > 0)
                        {
                            // General flags, cooldowns and texts, stored as "!key:value" entries.
                            _CheckSettings(configContent, ref configV1);
                        }
                    }

                    else if (asConfig[i] == "mediaDirect")
                    {
                        ++i;
                        if (asConfig[i].Contains("{"))
                        {
                            ++i;
                            while (asConfig[i] != "}")
                            {
                                if (asConfig[i].StartsWith("!"))
                                    configContent.Add(asConfig[i]);

                                ++i;
                            }
                        }

                        if (configContent != null && configContent.Count > 0)
                        {
                            // The first entry is the media folder path.
                            _CheckMediaDirectory(configContent, ref configV1);
                        }
                    }

                    else if(asConfig[i] == "clset")
                    {
                        ++i;
                        if (asConfig[i].Contains("{"))
                        {
                            ++i;
                            while (asConfig[i] != "}")
                            {
                                if (asConfig[i].StartsWith("!"))
                                    configContent.Add(asConfig[i]);

                                ++i;
                            }
                        }

                        if (configContent != null && configContent.Count > 0)
                        {
                            // Addon colour entries; parsing them replaces m_xAddonConfigV1.
                            _CheckCLSET(configContent, ref configV1);
                        }
                    }

                    else if(asConfig[i] == "database")
                    {
                        ++i;
                        if (asConfig[i].Contains("{"))
                        {
                            ++i;
                            while (asConfig[i] != "}")
                            {
                                // Unlike the other blocks, every line is kept here without needing
                                // a "!" prefix.
                                configContent.Add(asConfig[i]);
                                ++i;
                            }
                        }

                        if (configContent != null && configContent.Count > 0)
                        {
                            // Only the first line is used, and only when that folder still exists;
                            // otherwise a warning is logged and the path stays unset.
                            if(Directory.Exists(configContent[0]))
                            {
                                configV1.m_sMiniGameDatabasePath = configContent[0];
                            }
                            else
                            {
                                _LogMainWindow("MiniGame Database", "The database folder for the MiniGames databases doesnt exist anymore!", ELogStatus.WARNING);
                            }
                        }
                    }
                }

                return configV1;
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // The box is shown through ShowMessageBox, so it runs on the UI thread even when
                // loading happens elsewhere.
                ShowMessageBox("There was an error while loading the settings.", MessageboxStyle.Ok);
            }
            return configV1;
        }
        #endregion

        #region ConfigChecker V2

        /// <summary>
        /// Deserializes the JSON text into m_xConfig, fills in a missing osu Songs path when the
        /// user agrees, and then pushes the values into the pages. It returns false on any
        /// exception, after reporting that the config might be invalid.
        /// </summary>
        private bool CheckConfigV2(string asConfig)
        {
            try
            {
                _LogEvent("Loading config...");

                // Unknown JSON properties are ignored, and null values are skipped so the matching
                // ConfigV2 fields keep their defaults.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    ReferenceLoopHandling = ReferenceLoopHandling.Error,
                    NullValueHandling = NullValueHandling.Ignore
                };

                // If the text deserializes to null, the access on the next line throws and the
                // catch reports an invalid config.
                m_xMainWindow.Dispatcher.Invoke(() => m_xConfig = JsonConvert.DeserializeObject<ConfigV2>(asConfig, jsonSettings));

                if(string.IsNullOrEmpty(m_xConfig.m_sOsuSongsFolderPath))
                {
                    // No stored path: the local application data folder is searched, and the user
                    // is asked before the result is used.
                    var sPath = SearchForOsuDirectory();
                    if(sPath != null)
                    {
                        m_xMainWindow.Dispatcher.Invoke(() =>
                        {
                            if(ShowMessageBox("Found a Osu Songsfolder path at \n " + sPath + " do you want to use it?", MessageboxStyle.YesNo) == MessageboxButton.Yes)
                            {
                                m_xConfig.m_sOsuSongsFolderPath = sPath;
                                // Saved at once, so the accepted path is not lost even if a later
                                // step fails.
                                SaveSettings();
                                _LogMainWindow("Osu! Path", m_xConfig.m_sOsuSongsFolderPath);
                            }
                        });
                    }
                }
                else
                {
                    // A stored path that no longer exists is kept as it is; only a warning tells
                    // the user to update it.
                    if(!Directory.Exists(m_xConfig.m_sOsuSongsFolderPath))
                    {
                        _LogMainWindow("Warning", "Could not find Osu! directory. Check if the location changed and assign the new location in the settings", ELogStatus.WARNING);
                    }
                }

                // These run only after m_xConfig holds the loaded values, because each of them
                // reads from it.
                _SetMainPageSettings();
                _SetSettingsPageSettings();
                _SetMediaSettings();
                m_xMainWindow.SetHardwareAcceleration(m_xConfig.m_bDisableHardwareAcceleration);
                return true;
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                _LogMainWindow("Error", "Something went wrong while loading the bot. Your config might be invalid.", ELogStatus.ERROR);
                return false;
            }
        }

        /// <summary>
        /// If called from a thread other than the main page's, it re-invokes itself on that page's
        /// dispatcher and returns, so the checkbox is only touched on its own thread.
        /// </summary>
        private void _SetMainPageSettings()
        {
            try
            {
                if(!m_xMainWindow.m_xMainPage.Dispatcher.CheckAccess())
                {
                    m_xMainWindow.m_xMainPage.Dispatcher.Invoke(_SetMainPageSettings);
                    return;
                }

                m_xMainWindow.m_xMainPage.ShowMapChangesCheckBox.CheckStatusSilent = m_xConfig.m_bShowMapChangeInLog ? CheckState.Checked : CheckState.Unchecked;
            }
            catch(Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                _LogMainWindow("Error", "Something went wrong while loading the bot", ELogStatus.ERROR);
            }
        }

        /// <summary>
        /// Copies paths, cooldowns and custom texts into the settings page, first switching to that
        /// page's dispatcher thread the same way as _SetMainPageSettings.
        /// </summary>
        private void _SetSettingsPageSettings()
        {
            try
            {
                if(!m_xMainWindow.m_xSettingsPage.Dispatcher.CheckAccess())
                {
                    m_xMainWindow.m_xSettingsPage.Dispatcher.Invoke(_SetSettingsPageSettings);
                    return;
                }

                m_xMainWindow.m_xSettingsPage.OsuDirectoryTextBox.Text = m_xConfig.m_sOsuSongsFolderPath;
                // The cooldown values are read through Globals.m_xConfigHandler instead of this
                // instance's m_xConfig, so they match the loaded config only when that global
                // refers to this handler.
                m_xMainWindow.m_xSettingsPage.TimeoutTextBox.Text = Convert.ToString(Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime);
                m_xMainWindow.m_xSettingsPage.QuoteCooldownTextBox.Text = Convert.ToString(Globals.m_xConfigHandler.m_xConfig.m_iQuoteAwaitTime);
                m_xMainWindow.m_xSettingsPage.NpCooldownTextBox.Text = Convert.ToString(Globals.m_xConfigHandler.m_xConfig.m_iNpAwaitTime);
                m_xMainWindow.m_xSettingsPage.BotinfoCooldownTextBox.Text = Convert.ToString(Globals.m_xConfigHandler.m_xConfig.m_iBotInfoAwaitTime);
                m_xMainWindow.m_xSettingsPage.HelpCooldownTextBox.Text = Convert.ToString(Globals.m_xConfigHandler.m_xConfig.m_iHelpAwaitTime);
                m_xMainWindow.m_xSettingsPage.CustomNotPermittedTextTextBox.Text = m_xConfig.m_sNotPermittedText;
                m_xMainWindow.m_xSettingsPage.CustomPermissionTextTextBox.Text = m_xConfig.m_sPermissionText;
                m_xMainWindow.m_xSettingsPage.CustomNpTextTextBox.Text = m_xConfig.m_sNpText;
                m_xMainWindow.m_xSettingsPage.CustomTimeoutTextTextBox.Text = m_xConfig.m_sTimeoutText;

                // Called after the text boxes are filled, as the last step of the page update.
                m_xMainWindow.m_xSettingsPage.SetCheckBoxes();
            }
            catch(Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                _LogMainWindow("Error", "Something went wrong while loading the bot", ELogStatus.ERROR);
            }
        }

        /// <summary>
        /// Applies the media settings on the window's dispatcher. The player is created and
        /// notified only when the setting is enabled; a disabled setting only updates the checkbox
        /// and the path box.
        /// </summary>
        private void _SetMediaSettings()
        {
            try
            {
                m_xMainWindow.Dispatcher.Invoke(() =>
                {
                    m_xMainWindow.m_xSettingsPage.MediaPlayerCheckbox.CheckStatusSilent = m_xConfig.m_bMediaPlayer ? CheckState.Checked : CheckState.Unchecked;
                    m_xMainWindow.m_xSettingsPage.MediaDirectoryTextBox.Text = m_xConfig.m_sMediaPath;
                    if(m_xConfig.m_bMediaPlayer)
                    {
                        // The player is added once and reused on later loads.
                        if(m_xMainWindow.m_xMediaPlayer == null)
                            m_xMainWindow.AddMediaplayer();
                        m_xMainWindow.MediaPlayerStateChanged(m_xConfig.m_bMediaPlayer);
                    }
                });
            }
            catch(Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                _LogMainWindow("Error", "Something went wrong while loading the bot", ELogStatus.ERROR);
            }
        }
        #endregion

        #region V1 SubChecker
        /// <summary>
        /// Stores each entry without its "!" in lower case; duplicates are kept, and an exception
        /// keeps the entries added before it.
        /// </summary>
        private void _CheckWhiteList(List<string> configsContent, ref ConfigV1 xConfig)
        {
            try
            {
                for(int i = 0; i < configsContent.Count; ++i)
                {
                    xConfig.m_lsWhiteList.Add(configsContent[i].Substring(1).ToLower());
                }
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Only the first entry is used. A "!path" entry is accepted only when that folder exists;
        /// otherwise an error is logged and m_sOsuPath stays unset.
        /// </summary>
        private void _CheckOsuDirectory(List<string> configsContent, ref ConfigV1 xConfig)
        {
            try
            {
                string sEntry = configsContent[0];
                if (sEntry.StartsWith("!"))
                {
                    string sContent = sEntry.Substring(1);
                    if (Directory.Exists(sContent))
                    {
                        xConfig.m_sOsuPath = sContent;
                        _LogMainWindow("Osu! Directory", xConfig.m_sOsuPath);
                    }
                    else
                    {
                        _LogMainWindow("Error", "The Osu! directory " + sContent + " does not exist anymore.", ELogStatus.ERROR);
                    }
                }
                else
                {
                    // An entry without the prefix falls back to searching the local application
                    // data folder and asking the user with a Yes/No box.
                    string sPath = SearchForOsuDirectory();
                    if (sPath != null)
                    {
                        if(ShowMessageBox("Found a Osu Songsfolder path at \n " + sPath + " do you want to use it?", MessageboxStyle.YesNo) == MessageboxButton.Yes)
                        {
                            xConfig.m_sOsuPath = sPath;
                            _LogMainWindow("Osu! Path", xConfig.m_sOsuPath);
                        }
                    }
                    else
                    {
                        _LogMainWindow("Warning", "Could not find Osu! directory.", ELogStatus.WARNING);
                    }
                }
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Applies "!key:value" entries to ConfigV1. Example: "!timeoutTime:30" splits into
        /// "timeoutTime" and "30" and sets m_iTimeoutTime to 30. Unknown keys are ignored.
        /// </summary>
        private void _CheckSettings(List<string> configsContent, ref ConfigV1 xConfig)
        {
            try
            {
                string[] asSplitLine = new string[2] { "", "" };
                for(int i = 0; i < configsContent.Count; i++)
                {
                    // The split limit of 2 cuts only at the first colon. An entry without a colon
                    // yields one part, so the [1] access throws, and because the try wraps the
                    // whole loop, every later entry is skipped.
                    asSplitLine = configsContent[i].Substring(1).Split(":", 2);

                    if(asSplitLine[0] == "np")
                    {
                        // Most flags are only ever set to true on "Checked", so any other value
                        // leaves the ConfigV1 default in place.
                        if(asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bNp = true;
                        }
                    }
                    else if(asSplitLine[0] == "npMSN")
                    {
                        if(asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bNpMSN = true;
                        }
                    }
                    else if(asSplitLine[0] == "newOsuWebsite")
                    {
                        if(asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bNewOsuWebsite = true;
                        }
                    }
                    else if(asSplitLine[0] == "quote")
                    {
                        if(asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bQuote = true;
                        }
                    }
                    else if (asSplitLine[0] == "ar")
                    {
                        if (asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bPostAR = true;
                        }
                    }
                    else if (asSplitLine[0] == "blacklist")
                    {
                        if (asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bBlacklist = true;
                        }
                    }
                    else if (asSplitLine[0] == "mediaPlayer")
                    {
                        if (asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bMediaPlayer = true;
                        }
                    }
                    else if (asSplitLine[0] == "defaultMediaPath")
                    {
                        if (asSplitLine[1] == "False")
                        {
                            // This flag works the other way round: only "False" clears it, and any
                            // other value leaves the default.
                            xConfig.m_bDefaultMediaPath = false;
                        }
                    }
                    else if (asSplitLine[0] == "linkPermission")
                    {
                        if (asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bLinkPermission = true;
                        }
                    }
                    else if (asSplitLine[0] == "showHPCheckBox")
                    {
                        // The four show*CheckBox keys assign in both directions: "Checked" gives
                        // true and anything else gives false.
                        xConfig.m_bShowHP = asSplitLine[1] == "Checked";
                    }
                    else if (asSplitLine[0] == "showCSCheckBox")
                    {
                        xConfig.m_bShowCS = asSplitLine[1] == "Checked";
                    }
                    else if (asSplitLine[0] == "showODCheckBox")
                    {
                        xConfig.m_bShowOD = asSplitLine[1] == "Checked";
                    }
                    else if (asSplitLine[0] == "showARCheckBox")
                    {
                        xConfig.m_bShowAR = asSplitLine[1] == "Checked";
                    }
                    else if (asSplitLine[0] == "autopostMapLinkCheckBox")
                    {
                        if (asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bNpAutoPost = true;
                        }
                    }
                    else if (asSplitLine[0] == "showMapChangeInLog")
                    {
                        if (asSplitLine[1] == "Checked")
                        {
                            xConfig.m_bShowMapChangeInLog = true;
                        }
                    }
                    else if (asSplitLine[0] == "timeoutTime")
                    {
                        // Convert.ToInt32 throws on non-numeric text, which ends parsing of this
                        // block in the catch.
                        xConfig.m_iTimeoutTime = Convert.ToInt32(asSplitLine[1]);
                    }
                    else if (asSplitLine[0] == "npTime")
                    {
                        xConfig.m_iNpTime = Convert.ToInt32(asSplitLine[1]);
                    }
                    else if (asSplitLine[0] == "quoteTime")
                    {
                        xConfig.m_iQuoteTime = Convert.ToInt32(asSplitLine[1]);
                    }
                    else if (asSplitLine[0] == "customCommandTime")
                    {
                        xConfig.m_iCustomCommandTime = Convert.ToInt32(asSplitLine[1]);
                    }
                    else if (asSplitLine[0] == "botInfoTime")
                    {
                        xConfig.m_iBotInfoTime = Convert.ToInt32(asSplitLine[1]);
                    }
                    else if (asSplitLine[0] == "npCustomText")
                    {
                        // Because the split stops at the first colon, colons inside custom texts
                        // survive: "!npCustomText:a:b" stores "a:b".
                        xConfig.m_sNpText = asSplitLine[1];
                    }
                    else if (asSplitLine[0] == "timeoutCustomText")
                    {
                        xConfig.m_sTimeoutText = asSplitLine[1];
                    }
                    else if (asSplitLine[0] == "linkPermissionCustomText")
                    {
                        xConfig.m_sLinkPermissionText = asSplitLine[1];
                    }
                }
            }
            catch (Exception e)
            {
                _LogMainWindow("Error", e.ToString(), ELogStatus.ERROR);
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }


        /// <summary>
        /// Reads the media folder from the first entry. A path that differs from the osu path
        /// clears m_bDefaultMediaPath; a path equal to it reuses the osu path and leaves that flag
        /// unchanged.
        /// </summary>
        private void _CheckMediaDirectory(List<string> configsContent, ref ConfigV1 xConfig)
        {
            try
            {
                string sEntry = configsContent[0];
                if (sEntry.StartsWith("!"))
                {
                    string sContent = sEntry.Substring(1);
                    if (!Directory.Exists(sContent))
                    {
                        _LogMainWindow("Media Directory", "Media directory does not exist anymore!", ELogStatus.DEFAULT);
                    }
                    else
                    {
                        // m_sOsuPath is only set here if the configDirect block was parsed earlier
                        // in the file.
                        if (sContent != xConfig.m_sOsuPath)
                        {
                            xConfig.m_bDefaultMediaPath = false;
                            xConfig.m_sMediaPath = sContent;
                            _LogMainWindow("Media Directory", xConfig.m_sMediaPath);
                        }
                        else
                        {
                            xConfig.m_sMediaPath = xConfig.m_sOsuPath;
                            _LogMainWindow("Media Directory", xConfig.m_sMediaPath);
                        }
                    }
                }
                else
                {
                    _LogMainWindow("Error", "Couldnt find media directory.", ELogStatus.ERROR);
                }
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        private void _CheckCLSET(List<string> configsContent, ref ConfigV1 xConfig)
        {
            try
            {
                m_xAddonConfigV1 = new AddonConfigV1();

                List<string> asIdentifies = new List<string>();
                List<string> asValues = new List<string>();

                string[] asSplitted = new string[configsContent.Count];
                string[] asValueSplitted = new string[5];

                // The components live outside the loop, so a colour entry with fewer than four
                // numbers reuses the missing components from the previous entry.
                int iR = 0;
                int iG = 0;
                int iB = 0;
                int iA = 0;

                for(int i = 0; i < configsContent.Count; ++i)
                {
                    // "[|]" matches a literal pipe. An entry without one has no second part, so
                    // asSplitted[1] throws and the catch ends the whole block.
                    asSplitted = Regex.Split(configsContent[i], "[|]");
                    asIdentifies.Add(asSplitted[0]);
                    asValues.Add(asSplitted[1]);
                }

                for(int i = 0; i < asValues.Count; ++i)
                {
                    int iCount = 0;
                    // Numbers are parsed only when the identifier contains "Color"; the parts are
                    // taken in the order R, G, B, A, and any parts beyond four are ignored.
                    if(asIdentifies[i].Contains("Color"))
                    {
                        foreach(string text in Regex.Split(asValues[i], "[.]"))
                        {
                            if(iCount == 0)
                            {
                                iR = Convert.ToInt32(text);
                            }
                            else if(iCount == 1)
                            {
                                iG = Convert.ToInt32(text);
                            }
                            else if(iCount == 2)
                            {
                                iB = Convert.ToInt32(text);
                            }
                            else if(iCount == 3)
                            {
                                iA = Convert.ToInt32(text);
                            }
                            ++iCount;
                        }
                    }

                    if(asIdentifies[i].StartsWith("!playingTextColor"))
                    {
                        // Color.FromArgb throws for components outside 0 to 255, which ends
                        // parsing of the remaining entries.
                        m_xAddonConfigV1.m_xPlayingTextColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!lblKpsBackColor"))
                    {
                        m_xAddonConfigV1.m_xLblKpsBackColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!lblTotalBackColor"))
                    {
                        m_xAddonConfigV1.m_xLblTotalBackColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!keyCounterButtonBackColor"))
                    {
                        m_xAddonConfigV1.m_xKeyCounterButtonBackColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!keyCounterSettingsPreviewPanelBackColor"))
                    {
                        m_xAddonConfigV1.m_xKeyCounterSettingsPreviewPanelBackColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!pnlInfoBackColor"))
                    {
                        m_xAddonConfigV1.m_xPnlInfoBackColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!lblKpsForeColor"))
                    {
                        m_xAddonConfigV1.m_xLblKpsForeColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!lblTotalForeColor"))
                    {
                        m_xAddonConfigV1.m_LblTotalForeColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                    else if(asIdentifies[i].StartsWith("!keyCounterButtonForeColor"))
                    {
                        m_xAddonConfigV1.m_xKeyCounterButtonForeColor = System.Drawing.Color.FromArgb(iA, iR, iG, iB);
                    }
                }
            }
            catch (Exception e)
            {
                _LogMainWindow("Error", "Could not check the saved settings.\n" + e.ToString(), ELogStatus.ERROR);
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }
        #endregion

        /// <summary>
        /// Shows a modal box on the window's dispatcher and returns the button pressed; Canceled is
        /// the value if the box never assigns one. Errors are logged and rethrown to the caller.
        /// </summary>
        private MessageboxButton ShowMessageBox(string sText, MessageboxStyle eStyle)
        {
            try
            {
                MessageboxButton eButton = MessageboxButton.Canceled;
                m_xMainWindow.Dispatcher.Invoke(() =>
                {
                    eButton = CryMessagebox.Create(sText, eStyle);
                });
                return eButton;
            }
            catch (Exception e)
            {
                _LogMainWindow("Error", "Could not check the saved settings.\n" + e.ToString(), ELogStatus.ERROR);
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Looks through the immediate subfolders of the local application data folder for one
        /// whose path ends in "osu!" (case-sensitive), and returns the first subfolder in it whose
        /// name ends in "songs" in any case. It returns null when none is found. It uses no
        /// instance state, so it is static.
        /// </summary>
        internal static string SearchForOsuDirectory()
        {
            try
            {
                foreach (var sDirectory in Directory.GetDirectories(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)))
                {
                    if (sDirectory.EndsWith("osu!"))
                    {
                        foreach (var sSubDirectory in Directory.GetDirectories(sDirectory))
                        {
                            if (sSubDirectory.ToLower().EndsWith("songs"))
                            {
                                return sSubDirectory;
                            }
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // File system errors, such as denied access, are wrapped and thrown; CheckConfigV2
                // catches them and returns false.
                throw new Exception("Something went wrong while searching for the osu directory", e);
            }
        }

        private void _LogEvent(string sInfo)
        {
            try
            {
                // With no subscribers the null-conditional call does nothing.
                Log?.Invoke(sInfo);
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        /// <summary>
        /// Adds an entry to the main page log, with DEFAULT as the status unless one is given; a
        /// failure here is only recorded, so reporting never throws into the calling method.
        /// </summary>
        private void _LogMainWindow(string sName, string sDescription, ELogStatus eLogStatus = ELogStatus.DEFAULT)
        {
            try
            {
                m_xMainWindow.m_xMainPage.Log.AddEntry(sName, sDescription, eLogStatus, false);
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }
    }
}
