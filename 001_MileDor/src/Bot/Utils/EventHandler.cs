/*
 * Holds the delegate signatures used for events across the bot. Publishers and subscribers, such
 * as the command row's StringEvent and DatabaseHandler's LogEvent, share one type per payload
 * shape. The class has no state and is reached through static imports.
 */
using System.Collections.Generic;
using SyriNex.WPF;
using MileDor.Bot.Utils.Info;

namespace MileDor.Bot.Utils
{
    internal class EventHandler
    {
        internal delegate void BoolEvent(bool bBool);

        internal delegate void CommandEvent(Command.Command xCommand);

        internal delegate void ConnectionStateChangedEvent(ConnectionState xState, Profil xProfil);

        internal delegate void EmptyEvent();

        internal delegate void IntArrayEvent(int[] aiInfo);

        internal delegate void ListStringEvent(List<string> sInfo);

        /// <summary>
        /// The status defaults to DEFAULT, so callers may pass only a name and a description.
        /// </summary>
        internal delegate void LogEvent(string sName, string sDescription, ELogStatus eLogStatus = ELogStatus.DEFAULT);

        internal delegate void MSNChangedEvent(string sMSNInfo, bool bPlaying);

        internal delegate void MediaEntryClicked(MileDor.MediaPlayer.MediaPlayerEntry xEntry);

        internal delegate void ProfilChangedEvent(Profil xProfil);

        internal delegate void StringArrayEvent(string[] asInfo);

        internal delegate void StringEvent(string sInfo);

        internal delegate void StringInt(string sInfo, int iInteger);

        internal delegate void UserInfo(SyriNex.WPF.UserInfo.UserInfo xUserInfo);
    }
}
