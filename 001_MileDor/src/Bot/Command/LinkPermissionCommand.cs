/*
 * Times out and whispers senders who post URL-like words while link permission is on. OnCheck
 * skips the channel owner, permanently or temporarily permitted users, and messages with
 * osu.ppy.sh or new.ppy.sh links. Execute finds the first URL-like word, logs it through
 * checkForUrl, and sends one /timeout plus a whisper.
 */
using MileDor.Bot;
using SyriNex.WPF;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MileDor.Bot.Command {
    class LinkPermissionCommand : BotCommand {
        MainPage m_xWindow;
        string[] words;

        internal LinkPermissionCommand(MainPage xWindow)
            : base("!linkpermission",0,true) {
            m_xWindow = xWindow;
        }

        internal override bool Execute() {
            for (int i = 0; i < words.Length; i++) {
                if (!checkForUrl(words[i])) continue;
                // An empty or missing configured text falls back to the built-in wording, which
                // has the same {user} and {secs} placeholders.
                string sMessage = !string.IsNullOrEmpty(Globals.m_xConfigHandler.m_xConfig.m_sNotPermittedText) ? 
                                    Globals.m_xConfigHandler.m_xConfig.m_sNotPermittedText 
                                    : "You ({user}) are not permitted to use links, you will be timeouted for {secs}, ask a mod or the streamer for permission first please.";
                if (sMessage.Contains("{user}")) {
                    sMessage = sMessage.Replace("{user}", m_sUserId);
                }
                if (sMessage.Contains("{secs}")) {
                    sMessage = sMessage.Replace("{secs}", Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime.ToString());
                }
                Globals.m_xIrcBot.SendChatMessage("/timeout " + m_sUserId + " " + Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime);
                Globals.m_xIrcBot.SendChatMessage("/w " + m_sUserId + " " + sMessage);
                Globals.m_xBotLiveStatistics.m_iUsersBanned++;
                Globals.m_xBotLiveStatistics.m_iUsersBannedForPermissions++;
                return true;
            }
            return true;
        }
        
        internal override bool OnCheck() {
            // Both permission lists are held together, taken here permanent first and then
            // temporary. Names are compared with the lower-cased sender using ==.
            lock (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser) {
                lock (Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser) {
                    if (!Globals.m_xConfigHandler.m_xConfig.m_bLinkPermission ||
                        m_sUserId == Globals.m_xIrcBot.GetChannel() ||
                        Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser.Any(x => x.sName == m_sUserId) ||
                        Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser.Any(x => x.sName == m_sUserId)) return false;
                }
            }
            // One osu.ppy.sh or new.ppy.sh substring exempts the whole message, including any
            // other links in it.
            foreach (var t in words) {
                if (t.Contains("osu.ppy.sh") || t.Contains("new.ppy.sh")) {
                    return false;
                }
            }
            return true;
        }
        protected override void OnSetupParams(string[] parameters) {
            words = parameters;
        }

        bool checkForUrl(string sMessage) {
            // The first alternative matches a scheme and :// at the start of the word. The second
            // matches a dotted host-like run that ends on a character other than . , ( ) or
            // whitespace, so 'example.com' matches but 'hello.' does not.
            if (Regex.Match(sMessage, @"^(http|https|ftp|)\://|[a-zA-Z0-9\-\.]+\.[a-zA-Z](:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*[^\.\,\)\(\s]$")
                .Success) {
                double iTimeoutTime = Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime;
                // The log entry is written here, before Execute sends the timeout.
                _Log("Timeout", "User " + m_sUserId + " for " + iTimeoutTime + "secs");
                return true;
            }
            return false;
        }

        private void _Log(string sName, string sDescription, ELogStatus eLogStatus = ELogStatus.DEFAULT) {
            try {
                // Any failure from the log view reaches the caller.
                m_xWindow.m_xMainPage.Log.AddEntry(sName, sDescription, eLogStatus);
            } catch {
                throw;
            }
        }
    }
}
