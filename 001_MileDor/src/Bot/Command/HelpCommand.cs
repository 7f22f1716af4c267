/*
 * Answers !help by mentioning the sender with the built-in command names followed by every
 * configured custom command, then waits out its cooldown.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace MileDor.Bot.Command {
    class HelpCommand : BotCommand {
        internal HelpCommand() 
            : base("!help", Globals.m_xConfigHandler.m_xConfig.m_iHelpAwaitTime) { }

        internal override bool Execute() {
            try {
                // The counter goes up before sending, so a failed send still counts.
                Globals.m_xBotLiveStatistics.m_iUsedHelp++;
                    
                string sCommands = "!np, !help, !quote, !botlink, !botinfo, ";
                ObservableCollection<Command> lcCommands = Globals.m_xConfigHandler.m_xConfig.m_lxCommands;
                // Locking the collection keeps this loop from running at the same time as other
                // code that locks the same instance to edit it.
                lock (lcCommands) {
                    foreach (var command in Globals.m_xConfigHandler.m_xConfig.m_lxCommands) {
                        sCommands += command.sName + ", ";
                    }
                }
                // Removes the trailing ', '. The fixed prefix makes the string long enough, so
                // custom commands !a and !b give '..., !botinfo, !a, !b'.
                sCommands = sCommands.Substring(0, sCommands.Length - 2);
                Globals.m_xIrcBot.SendChatMessage("@" + m_sUserId + " these are the available commands: " + sCommands);
                if (m_xEnableTimer != null) {
                    bEnabled = false;
                    m_xEnableTimer.Start();
                }
                return true;
            }
            catch (Exception e) {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                return false;
            }
        }
        
        internal override bool OnCheck() {
            return bEnabled;
        }

        protected override void OnSetupParams(string[] parameters) { }
    }
}
