/*
 * Reads back the profile that StartupControl._CreateProfil writes (profiles\default.prf) into a
 * Profil: one value a line, each after a ';'.
 */
using System;
using System.IO;
using System.Linq;
using MileDor.Bot.Utils.Info;

namespace MileDor.Bot.Utils.FirstStart
{
    internal static class ProfilReader
    {
        /// <summary>
        /// Reads a profile back as _CreateProfil writes it: the ';ip', ';port', ';bot', ';oauth' and ';chan'
        /// lines, or only ';chan' for the prebuilt account.
        /// </summary>
        internal static Profil Read(string sPath)
        {
            string[] asValues = File.ReadAllLines(sPath).Where(sLine => sLine.StartsWith(";")).Select(sLine => sLine.Substring(1).Trim()).ToArray();
            if (asValues.Length == 1)
            {
                return new Profil()
                {
                    sProfilName = Path.GetFileNameWithoutExtension(sPath),
                    sIP = "irc.twitch.tv",
                    iPort = 6667,
                    sBotName = "demo_chat_account",
                    sOAuth = "oauth:<TWITCH_OAUTH_TOKEN>",
                    sChannelName = asValues[0]
                };
            }
            if (asValues.Length != 5 || !int.TryParse(asValues[1], out int iPort))
            {
                throw new Exception("Not a valid profile: " + sPath);
            }
            return new Profil()
            {
                sProfilName = Path.GetFileNameWithoutExtension(sPath),
                sIP = asValues[0],
                iPort = iPort,
                sBotName = asValues[2],
                sOAuth = asValues[3],
                sChannelName = asValues[4]
            };
        }
    }
}
