/*
 * Runs a chat bot over the IRC client held in Globals. ProfilChanged builds a new IrcClient and
 * joins the channel. Run starts a read loop that waits for the channel's end-of-names line, then
 * waits for the database handler to be prepared, and then hands each non-empty line to
 * _CheckMessage on a thread-pool task. _CheckMessage answers pings, records first-seen chatters in
 * a table named after the channel, matches user-defined config commands, and handles !permit from
 * the channel owner. It also passes the sender and text to _CheckActiveCommands, which runs the
 * built-in commands that AssignCommands sets and RegisterCommand extends.
 */
using SyriNex.WPF.UserInfo;
using MileDor.Bot.Command;
using MileDor.Bot.Twitch;
using MileDor.Bot.Utils;
using MileDor.Bot.Utils.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SyriNex;
using SyriNex.WPF;

namespace MileDor.Bot
{
    class Bot
    {
        internal event Utils.EventHandler.LogEvent Log;
        /// <summary>
        /// Starts with an empty handler so the direct calls in _ReadIRC and ProfilChanged work with
        /// no subscribers; Log has no default, so most callers use ?.Invoke.
        /// </summary>
        internal event Utils.EventHandler.ConnectionStateChangedEvent ConnectionStateChanged = delegate { };

        // should the bot be running?
        internal bool IsBotRunning
        {
            // Set true by Run and set false by Stop or by any failure caught in _ReadIRC; the main
            // read loop ends once it is false.
            get;
            private set;
        }

        private MainPage m_xMainWindow;
        /// <summary>
        /// Assigned only in ProfilChanged and sent along with every connection state event.
        /// </summary>
        private Profil m_xProfil;
        /// <summary>
        /// Set true when the channel's end-of-names line arrives and cleared by the welcome line;
        /// while false, _CheckMessage only answers pings.
        /// </summary>
        private bool m_bConnected = false;

        /// <summary>
        /// Built-in commands checked against every chat message; replaced wholesale by
        /// AssignCommands and appended to by RegisterCommand.
        /// </summary>
        private List<BotCommand> m_lxActiveCommands = new List<BotCommand>();

        internal void Run(MainPage xMainWindow)
        {
            try
            {
                // Stored for the !permit handler and for AssignCommands, which passes it to two
                // commands, so AssignCommands must follow Run for them to receive the window.
                m_xMainWindow = xMainWindow;
            }
            catch (Exception s)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), s);
                Log("Shit", "Abort the ship, shits going down.\n" + s, ELogStatus.ERROR);
            }

            try 
            {
                IsBotRunning = true;
                // _ReadIRC runs on this thread until its first await, so Run blocks through the
                // connection wait; because it is async void, its later exceptions never reach this
                // catch and are handled inside it.
                _ReadIRC();
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        private async void _ReadIRC()
        {
            try
            {
                // Discards raw lines until the join completes; for channel "foo" the line ending
                // in "#foo :End of /NAMES list" ends this phase. The Thread.Sleep below blocks the
                // calling thread for 10 ms per line.
                while (!m_bConnected)
                {
                    string sChat = Globals.m_xIrcBot.ReadMessage().Trim();
                    Thread.Sleep(10);
                    if (sChat.EndsWith("#" + Globals.m_xIrcBot.GetChannel() + " :End of /NAMES list"))
                    {
                        m_bConnected = true;

                        ConnectionStateChanged(ConnectionState.Connected, m_xProfil);
                    }
                }

                // Chat handling writes to the database, so lines are not read until the handler
                // exists and reports it is prepared.
                while (Globals.m_xDBHandler == null || !Globals.m_xDBHandler.IsPrepaired)
                {
                    await Task.Delay(100);
                }

                while (IsBotRunning)
                {
                    // Polls every 500 ms while no client has been created.
                    if (Globals.m_xIrcBot == null)
                    {
                        await Task.Delay(500);
                        continue;
                    }

                    // read and cut Message
                    string sMessage = Globals.m_xIrcBot.ReadMessage().Trim();

                    // parse chat message
                    if (sMessage != "")
                    {
                        // Not awaited, so messages are handled concurrently and may finish out of
                        // order; exceptions thrown in _CheckMessage stay on that task.
                        Task.Run(() =>
                        {
                            _CheckMessage(sMessage);
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // A direct Win32Exception is written to CrashReport.txt and shown in a message
                // box; the other two branches handle wrapped and ordinary exceptions.
                if (e is Win32Exception wexception)
                {
                    ConnectionStateChanged(ConnectionState.Disconnected, m_xProfil);
                    File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", wexception.ToString(), System.Text.Encoding.UTF8);

                    Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);

                    CryMessagebox.Create(wexception.ToString());
                }
                else if (e.InnerException is Win32Exception wwexception)
                {
                    // A wrapped Win32Exception with ErrorCode 10004 gets no event, report or log;
                    // the loop still ends below.
                    if (wwexception.ErrorCode != 10004)
                    {
                        ConnectionStateChanged(ConnectionState.Disconnected, m_xProfil);
                        File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", wwexception.ToString(), System.Text.Encoding.UTF8);
                        CryMessagebox.Create(wwexception.ToString());
                        Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                    }
                }
                else
                {
                    ConnectionStateChanged(ConnectionState.Disconnected, m_xProfil);
                    Globals.m_xLogHandler.LogError(e.ToString());
                    Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                    Log("ERROR", e.Message, ELogStatus.ERROR);
                }

                // Every failure ends the read loop, so reading resumes only after Run is called
                // again.
                IsBotRunning = false;
            }
        }

        /// <summary>
        /// is called when theres a new message send by twitch
        /// </summary>
        /// <param name="sMessage">the message that was send</param>
        private void _CheckMessage(string sMessage)
        {
            try
            {
                if (sMessage.Contains("PING :tmi.twitch.tv"))
                {
                    // "PING :tmi.twitch.tv" splits on spaces into ["PING", ":tmi.twitch.tv"], so
                    // the reply sent is "PONG :tmi.twitch.tv".
                    string Reply = sMessage.Split(' ')[1];
                    Globals.m_xIrcBot.SendIrcMessage("PONG " + Reply);
                }
                else if (sMessage == ":tmi.twitch.tv 001 " + Globals.m_xIrcBot.GetUserName() + " :Welcome, GLHF!")
                {
                    // Later chat lines are ignored until m_bConnected is set true again, which
                    // happens only in the first loop of _ReadIRC.
                    m_bConnected = false;
                }
                else if (m_bConnected)
                {
                    // cut off the ':' at the start of the message
                    sMessage = sMessage.Substring(1);

                    // remove trash from the name thats important for us
                    string[] chat = Regex.Split(sMessage, "[!+]");

                    // cut the message so we can sort out the Name of the message
                    sMessage = sMessage.Split(new string[] { ":" }, 2, StringSplitOptions.None)[1];

                    string sChatID = chat[0];

                    // Fire-and-forget lookup that stores each chatter once per channel table,
                    // using the Twitch id from the REST reply.
                    Task.Run(() =>
                    {
                        var (statusCode, data) = Globals.m_xRestClient.RequestUserData(sChatID);
                        if (statusCode == HttpStatusCode.OK)
                        {
                            TwitchUser _twitchUser = data as TwitchUser;
                            // Single quotes are doubled so the name fits inside a quoted SQL
                            // literal, e.g. O'Neil becomes O''Neil.
                            string sLoginName = _twitchUser.sLoginName.Replace("'", "''");
                            if (Globals.m_xDBHandler.GetCount("select count(name) as count from " + Globals.m_xIrcBot.GetChannel() + " where name='" + sLoginName + "'") == 0)
                            {
                                // The updated column receives the date in the current culture's
                                // short date format.
                                Globals.m_xDBHandler.ExecuteCommandQuery(String.Format("insert into {0} (name, twitchid, updated) values ('{1}', {2}, '{3}')", Globals.m_xIrcBot.GetChannel(), sLoginName, _twitchUser.ID, DateTime.Now.ToShortDateString()));
                            }
                            return;
                        }

                        // Any status other than OK assumes the payload is a TwitchError.
                        TwitchError _twitchError = data as TwitchError;
                        Log?.Invoke("TwitchAPI Error", $"({_twitchError.eErrorCode}) - {_twitchError.sErrorMessage}, {_twitchError.sErrorType}", ELogStatus.ERROR);
                    });

                    // check if active commands were called
                    Task.Run(() =>
                    {
                        _CheckActiveCommands(new string[] { sChatID, sMessage });
                    });

                    // check if a user command was called
                    lock (Globals.m_xConfigHandler.m_xConfig.m_lxCommands)
                    {
                        // Locked because AddCommands checks the same list under the same lock; the
                        // whole trimmed message must equal the name ignoring case, and only the
                        // first match responds.
                        foreach (Command.Command userCommand in Globals.m_xConfigHandler.m_xConfig.m_lxCommands)
                        {
                            if (string.Equals(userCommand.sName, sMessage, StringComparison.OrdinalIgnoreCase))
                            {
                                userCommand.Respond(sChatID);
                                Log?.Invoke("Command", userCommand.sName + " was called.", ELogStatus.DEFAULT);
                                break;
                            }
                        }
                    }

                    //!permit command
                    if (sMessage.StartsWith("!permit") && sChatID == Globals.m_xIrcBot.GetChannel())
                    {
                        // An empty separator array splits on whitespace, so "!permit bob 60 true"
                        // yields four parts: name, user, seconds and permanence.
                        string[] asMessageParts = sMessage.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                        if (asMessageParts.Length != 3 && asMessageParts.Length != 4)
                        {
                            Globals.m_xIrcBot.SendChatMessage("@" + sChatID + " '" + sMessage + "' is not valid, use it like this: !permit [user] [time] [true|false] (time in seconds, the last value indicates whether its permanent or not)");
                        }
                        else if (!int.TryParse(asMessageParts[2], out int iTime))
                        {
                            Globals.m_xIrcBot.SendChatMessage("@" + sChatID + " '" + asMessageParts[2] + "' is not a valid time.");
                        }
                        else
                        {
                            Uri uriProfilePicture = default;
                            // Runs synchronously on this message's task; the user must exist so
                            // the permission entry can show their profile image.
                            var (statusCode, data) = Globals.m_xRestClient.RequestUserData(asMessageParts[1]);
                            if (statusCode == HttpStatusCode.OK && data is TwitchUser)
                            {
                                TwitchUser user = (TwitchUser)data;
                                // Throws if the link is not absolute; the outer catch then logs
                                // and rethrows.
                                uriProfilePicture = new Uri(user.sProfileImageLink, UriKind.Absolute);
                            }
                            else
                            {
                                Globals.m_xIrcBot.SendChatMessage("@" + sChatID + " '" + asMessageParts[1] + "' is not a twitch user.");
                                return;
                            }


                            dynamic _listViewItem;
                            // A missing fourth part or "false" gives a timed entry, "true" a
                            // permanent one, and anything else is rejected by whisper.
                            if (asMessageParts.Length == 4 && asMessageParts[3] != "false")
                            {
                                if (asMessageParts[3] != "true")
                                {
                                    Globals.m_xIrcBot.SendChatMessage("/w " + sChatID + " '" + asMessageParts[3] + "' is not a valid argument.");
                                    return;
                                }

                                // The user name is lowercased before storage; the permanent entry
                                // receives the same time value.
                                _listViewItem = new PermanentUserInfo(asMessageParts[1].ToLower(), iTime, uriProfilePicture);
                            }
                            else
                            {
                                _listViewItem = new UserInfo(asMessageParts[1].ToLower(), iTime, uriProfilePicture);
                            }

                            m_xMainWindow.AddLinkPermissionEntry(_listViewItem);
                        }
                    }

                    // Matches "!botlink" anywhere in the message, not only at the start.
                    if (sMessage.Contains("!botlink"))
                    {
                        Globals.m_xIrcBot.SendChatMessage("Twitchbot link: https://downloads.example/twitchbot");
                    }
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());

                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                // The new exception carries only the original text and stays on the Task.Run task
                // that called this method.
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Expects a two-element array: sender login first, message text second.
        /// </summary>
        private void _CheckActiveCommands(object[] asChatInfo)
        {
            try
            {
                string sChatID = asChatInfo[0] as string;
                string sMessage = asChatInfo[1] as string;

                // Splits on whitespace; the command name itself is the first parameter.
                string[] sParams = sMessage.Split();

                // Iterates a copy so RegisterCommand calls made while commands run do not break
                // the enumeration.
                foreach (BotCommand command in m_lxActiveCommands.ToArray())
                {
                    // For "!quote", the message "!quote 3" matches but "!quotes" does not;
                    // commands with bAlwaysRun see every message.
                    if (!sMessage.StartsWith(command.sCommandName + " ") && !sMessage.Equals(command.sCommandName) && !command.bAlwaysRun)
                    {
                        continue;
                    }

                    // Parameters must be set before OnCheck, which decides whether Execute runs.
                    command.SetupParams(sChatID, sParams);

                    if (command.OnCheck())
                    {
                        command.Execute();
                    }
                }
            }
            catch (Exception s)
            {
                // An exception from one command skips the remaining commands for this message.
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), s);
                Log?.Invoke("Warning", "Something went wrong\n" + s, ELogStatus.WARNING);
            }
        }

        internal void AssignCommands()
        {
            try
            {
                // Replaces the list, so commands added earlier through RegisterCommand are
                // dropped.
                m_lxActiveCommands = new List<BotCommand>()
                {
                    new CheckForBlacklistCommand(),
                    new BotInfoCommand(),
                    new QuoteCommand(),
                    new HelpCommand(),
                    new LinkPermissionCommand(m_xMainWindow),
                    new PostOsuMapCommand(m_xMainWindow),
                    new AddCommandCommand(this)
                };
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                Log?.Invoke("Error", "Could not get the active commands.", ELogStatus.WARNING);
                throw new Exception(e.ToString());
            }
        }

        internal async void Stop()
        {
            try 
            {
                IsBotRunning = false;

                // Gives the read loop time to see IsBotRunning as false before the client is
                // released.
                await Task.Delay(1000);

                Globals.m_xIrcBot.Release();
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        internal void RegisterCommand(BotCommand command)
        {
            try
            {
                // No duplicate check, so registering the same name twice runs both.
                m_lxActiveCommands.Add(command);
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        internal void UpdateCommandCooldown(string sCommandName, int iCooldown)
        {
            try
            {
                // Only the first command whose name matches exactly, including case, is updated;
                // no match changes nothing.
                foreach (BotCommand command in m_lxActiveCommands)
                {
                    if (command.sCommandName == sCommandName)
                    {
                        command.iCD = iCooldown;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        // called when the bots profil was changed so we have to reconnect to twitch because, idk its just easier.
        internal void ProfilChanged(Profil xProfil)
        {
            try
            {
                // Listeners are told Connecting before the old client is released.
                ConnectionStateChanged(ConnectionState.Connecting, xProfil);

                if (Globals.m_xIrcBot != null)
                {
                    Globals.m_xIrcBot.Release();
                }
                
                m_xProfil = xProfil;
                // The read loop uses the global client on its next read.
                Globals.m_xIrcBot = new IrcClient(xProfil.sIP, xProfil.iPort, xProfil.sBotName, xProfil.sOAuth);
                Globals.m_xIrcBot.JoinRoom(xProfil.sChannelName);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                Log?.Invoke("Error", "Could not switch profiles, please restart the bot!", ELogStatus.ERROR);
            }
        }
    }
}
