/*
 * The program's shared state: the handlers, clients and statistics that every page, command and
 * job of the bot reaches. App's start fills them in.
 */
using System;
using System.Collections.Generic;
using MileDor.Bot.Twitch;
using MileDor.Bot.Utils;
using MileDor.Bot.Utils.Config;
using MileDor.Bot.Utils.Environment;
using MileDor.Bot.Utils.Info;

namespace MileDor
{
    internal static class Globals
    {
        internal static ExceptionManager m_xExceptionManager = new ExceptionManager();
        internal static ConfigHandler m_xConfigHandler;
        internal static LogHandler m_xLogHandler;
        internal static EnvironmentController m_xEnvironmentController;
        internal static DatabaseHandler m_xDBHandler;
        internal static RestClient m_xRestClient;
        internal static IrcClient m_xIrcBot;

        // the program's folder, ending in a separator
        internal static string m_sBotPath = AppDomain.CurrentDomain.BaseDirectory;

        internal static BotInfo m_xBotInfo;
        internal static Version m_xBgUpdaterVer = new Version("1.0.0.0");
        internal static Statistics m_xBotLiveStatistics = new Statistics();
        internal static Statistics m_xBotTotalStatistics = new Statistics();
        internal static List<PrivilegedProfil> m_lxPrivileged = new List<PrivilegedProfil>();

        internal static string m_sOAuth;
        internal static string m_sMsnSong;
        internal static string m_sMsnDiff;
        internal static bool m_bBotRunning;
    }
}
