/*
 * Whispers the sender the channel, bot version, branch and updater version, then stays disabled
 * for the configured bot-info wait time.
 */
using System;

namespace MileDor.Bot.Command {
    class BotInfoCommand : BotCommand {
        internal BotInfoCommand() 
            : base("!botinfo", Globals.m_xConfigHandler.m_xConfig.m_iBotInfoAwaitTime) { }

        internal override bool Execute() {
            try {
                Globals.m_xIrcBot.SendChatMessage(string.Format("/w {0} (CH:{1}) Twichbot ver. {2} running on {3}, Updater ver. {4}", m_sUserId, Globals.m_xIrcBot.GetChannel(), Globals.m_xBotInfo.GetVersion(), Globals.m_xBotInfo.GetBranch(), Globals.m_xBgUpdaterVer));
                // The command disables itself only when a cooldown timer exists. If sending
                // throws, the catch returns false before bEnabled is cleared, so no cooldown
                // starts.
                if (m_xEnableTimer != null) {
                    bEnabled = false;
                    _StartBotInfoTimer();
                }
                return true;
            }
            catch (Exception e) {
                Globals.m_xLogHandler.LogError(e.ToString());
                return false;
            }
        }

        internal override bool OnCheck() {
            return bEnabled;
        }

        protected override void OnSetupParams(string[] parameters) { }

        private void _StartBotInfoTimer() {
            m_xEnableTimer.Start();
        }
    }
}
