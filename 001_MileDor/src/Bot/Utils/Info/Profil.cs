/*
 * Holds one profile: name, IP string, port, bot name, OAuth string, channel name and Twitch user
 * data.
 */
using MileDor.Bot.Twitch;

namespace MileDor.Bot.Utils.Info
{
    internal struct Profil
    {
        internal string sProfilName;
        internal string sIP;
        internal string sBotName;
        internal string sOAuth;
        internal string sChannelName;
        internal int iPort;
        internal TwitchUser xUserData;

	}
}
