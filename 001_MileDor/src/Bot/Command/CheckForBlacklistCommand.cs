/*
 * Runs on every message, with an empty name and always-run set, and times out the sender when any
 * word equals a configured blacklist entry.
 */
namespace MileDor.Bot.Command {
    class CheckForBlacklistCommand : BotCommand {
        
        string[] words;
        
        internal CheckForBlacklistCommand() 
            :base("", 0, true) { }
        
        internal override bool Execute() {
            // Words must match whole and with the same case. The first match sends one /timeout
            // and the configured notice, then returns, so a message with several bad words counts
            // only once in the ban statistics.
            foreach (var word in words)
                foreach (string blacklistWord in Globals.m_xConfigHandler.m_xConfig.m_lsBlacklist) {
                    if (blacklistWord != word) continue;
                    string sMessage = Globals.m_xConfigHandler.m_xConfig.m_sTimeoutText;
                    // {user} and {secs} in the timeout text become the sender and m_iTimeoutTime.
                    // For example, '{user} out for {secs}s' with 600 gives 'name out for 600s'.
                    if (sMessage.Contains("{user}")) {
                        sMessage = sMessage.Replace("{user}", m_sUserId);
                    }
                    if (sMessage.Contains("{secs}")) {
                        sMessage = sMessage.Replace("{secs}", Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime.ToString());
                    }
                    Globals.m_xIrcBot.SendChatMessage("/timeout " + m_sUserId + " " + Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime);
                    Globals.m_xIrcBot.SendChatMessage(sMessage);
                    Globals.m_xBotLiveStatistics.m_iUsersBanned++;
                    Globals.m_xBotLiveStatistics.m_iUsersBannedForBadWords++;
                    return true;
                }
            return true;
        }
        
        internal override bool OnCheck() {
            return bEnabled;
        }
        
        protected override void OnSetupParams(string[] parameters) {
            words = parameters;
        }
    }
}
