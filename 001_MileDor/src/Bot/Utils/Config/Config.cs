/*
 * Defines the bot's settings in an older shape (ConfigV1) and a newer, JSON-mapped shape
 * (ConfigV2), and moves values from the first into the second. ConvertConfig is declared on the
 * shared base class Config, so either subclass can run it. It copies each V1 field into an
 * existing ConfigV2, renaming several on the way, for example m_iNpTime becomes m_iNpAwaitTime and
 * m_sLinkPermissionText becomes m_sNotPermittedText. Fields with no V1 counterpart keep their
 * ConfigV2 initializer values. AddonConfigV1 stands apart from Config and only groups colour
 * values.
 */
using MileDor.Bot.Command;
using MileDor.UserControls.KeyCounter;
using SyriNex.WPF.UserInfo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace MileDor.Bot.Utils.Config
{
    class Config
    {
        /// <summary>
        /// Fills the ConfigV2 that is passed in rather than building a new one; the ref is never
        /// reassigned. It returns true once every assignment succeeds. It returns false after
        /// logging if anything throws, for example a NullReferenceException when either argument is
        /// null. In that case the fields copied before the failure stay changed.
        /// </summary>
        internal bool ConvertConfig(ConfigV1 xConfigV1, ref ConfigV2 xConfigV2)
        {
            try
            {
                // The bool flags carry over one to one under the same names.
                xConfigV2.m_bBlacklist = xConfigV1.m_bBlacklist;
                xConfigV2.m_bLinkPermission = xConfigV1.m_bLinkPermission;
                xConfigV2.m_bMediaPlayer = xConfigV1.m_bMediaPlayer;
                xConfigV2.m_bNewOsuWebsite = xConfigV1.m_bNewOsuWebsite;
                xConfigV2.m_bNp = xConfigV1.m_bNp;
                xConfigV2.m_bNpAutoPost = xConfigV1.m_bNpAutoPost;
                xConfigV2.m_bNpMSN = xConfigV1.m_bNpMSN;
                xConfigV2.m_bPostAR = xConfigV1.m_bPostAR;
                xConfigV2.m_bPostCS = xConfigV1.m_bPostCS;
                xConfigV2.m_bPostHP = xConfigV1.m_bPostHP;
                xConfigV2.m_bPostOD = xConfigV1.m_bPostOD;
                xConfigV2.m_bQuote = xConfigV1.m_bQuote;
                xConfigV2.m_bShowAR = xConfigV1.m_bShowAR;
                xConfigV2.m_bShowCS = xConfigV1.m_bShowCS;
                xConfigV2.m_bShowHP = xConfigV1.m_bShowHP;
                xConfigV2.m_bShowOD = xConfigV1.m_bShowOD;
                // The V1 "...Time" values land in the V2 "...AwaitTime" fields; only
                // m_iTimeoutTime keeps its name.
                xConfigV2.m_iBotInfoAwaitTime = xConfigV1.m_iBotInfoTime;
                xConfigV2.m_iNpAwaitTime = xConfigV1.m_iNpTime;
                xConfigV2.m_iQuoteAwaitTime = xConfigV1.m_iQuoteTime;
                xConfigV2.m_iTimeoutTime = xConfigV1.m_iTimeoutTime;
                // The lists and the command collection are reference types, so after this step
                // ConfigV1 and ConfigV2 hold the same list instances, and a change through one is
                // seen through the other.
                xConfigV2.m_lsBlacklist = xConfigV1.m_lsBlacklist;
                xConfigV2.m_lsQuote = xConfigV1.m_lsQuote;
                xConfigV2.m_lsWhiteList = xConfigV1.m_lsWhiteList;
                xConfigV2.m_lxCommands = xConfigV1.m_lxCommands;
                xConfigV2.m_sNotPermittedText = xConfigV1.m_sLinkPermissionText;
                // Setting this to empty replaces the default template from the ConfigV2
                // initializer, so a converted config carries no permission text.
                xConfigV2.m_sPermissionText = "";
                xConfigV2.m_sMediaPath = xConfigV1.m_sMediaPath;
                xConfigV2.m_sDatabasePath = xConfigV1.m_sMiniGameDatabasePath;
                xConfigV2.m_sNpText = xConfigV1.m_sNpText;
                xConfigV2.m_sOsuSongsFolderPath = xConfigV1.m_sOsuPath;
                xConfigV2.m_sTimeoutText = xConfigV1.m_sTimeoutText;
                xConfigV2.m_bShowMapChangeInLog = xConfigV1.m_bShowMapChangeInLog;
                return true;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                return false;
            }
        }
    }

    /// <summary>
    /// Flat field set with no serialization attributes. m_bDefaultMediaPath, m_sMsnSong, m_sMsnDiff
    /// and m_iCustomCommandTime have no place in ConvertConfig.
    /// </summary>
    internal class ConfigV1 : Config
    {
        internal bool m_bNp;
        internal bool m_bNpMSN;
        internal bool m_bNewOsuWebsite;
        internal bool m_bShowMapChangeInLog;
        internal bool m_bQuote;
        internal bool m_bPostHP;
        internal bool m_bPostCS;
        internal bool m_bPostOD;
        internal bool m_bPostAR;
        internal bool m_bBlacklist;
        internal bool m_bMediaPlayer;
        internal bool m_bDefaultMediaPath;
        internal bool m_bLinkPermission;
        internal bool m_bNpAutoPost;
        internal bool m_bShowHP = true;
        internal bool m_bShowCS = true;
        internal bool m_bShowOD = true;
        internal bool m_bShowAR = true;

        internal string m_sMiniGameDatabasePath;
        internal string m_sMediaPath;
        internal string m_sOsuPath;
        internal string m_sNpText;
        internal string m_sTimeoutText;
        internal string m_sLinkPermissionText;
        internal string m_sMsnSong;
        internal string m_sMsnDiff;

        internal int m_iNpTime;
        internal int m_iQuoteTime;
        internal int m_iCustomCommandTime;
        internal int m_iBotInfoTime;
        internal int m_iTimeoutTime = 1;

        internal List<string> m_lsWhiteList = new List<string>();
        internal List<string> m_lsBlacklist = new List<string>();
        internal List<string> m_lsQuote = new List<string>();

        internal ObservableCollection<Command.Command> m_lxCommands = new ObservableCollection<Command.Command>();
    }

    /// <summary>
    /// Json.NET serializes non-public fields only when they carry JsonProperty, so each attribute
    /// below both opts its internal field in and fixes its key name. When a key is missing on load,
    /// the field keeps its initializer value.
    /// </summary>
    [JsonObject]
    class ConfigV2 : Config
    {
        [JsonProperty(PropertyName = "UseNp")]
        internal bool m_bNp;
        [JsonProperty(PropertyName = "UseNpMSN")]
        internal bool m_bNpMSN;
        [JsonProperty(PropertyName = "LogMapChange")]
        internal bool m_bShowMapChangeInLog;
        [JsonProperty(PropertyName = "UseNewOsuWebsite")]
        internal bool m_bNewOsuWebsite;
        [JsonProperty(PropertyName = "AllowQuote")]
        internal bool m_bQuote;
        [JsonProperty(PropertyName = "PostHP")]
        internal bool m_bPostHP;
        [JsonProperty(PropertyName = "PostCS")]
        internal bool m_bPostCS;
        [JsonProperty(PropertyName = "PostOD")]
        internal bool m_bPostOD;
        [JsonProperty(PropertyName = "PostAR")]
        internal bool m_bPostAR;
        [JsonProperty(PropertyName = "EnableBlacklist")]
        internal bool m_bBlacklist;
        [JsonProperty(PropertyName = "EnableMediaPlayer")]
        internal bool m_bMediaPlayer;
        [JsonProperty(PropertyName = "EnableLinkPermission")]
        internal bool m_bLinkPermission;
        [JsonProperty(PropertyName = "EnableMapAutopost")]
        internal bool m_bNpAutoPost;
        [JsonProperty(PropertyName = "DatabasePath")]
        internal string m_sDatabasePath;
        [JsonProperty(PropertyName = "MediaPath")]
        internal string m_sMediaPath;
        [JsonProperty(PropertyName = "NpAwaitTime")]
        internal int m_iNpAwaitTime;
        [JsonProperty(PropertyName = "QuoteAwaitTime")]
        internal int m_iQuoteAwaitTime;
        [JsonProperty(PropertyName = "BotInfoAwaitTime")]
        internal int m_iBotInfoAwaitTime;
        /// <summary>
        /// No V1 field maps here, so converted configs keep the default of 0.
        /// </summary>
        [JsonProperty(PropertyName = "HelpAwaitTime")]
        internal int m_iHelpAwaitTime;
        [JsonProperty(PropertyName = "HardwareAcceleration")]
        internal bool m_bDisableHardwareAcceleration;
        [JsonProperty(PropertyName = "ShowHP")]
        internal bool m_bShowHP = true;
        [JsonProperty(PropertyName = "ShowCS")]
        internal bool m_bShowCS = true;
        [JsonProperty(PropertyName = "ShowOD")]
        internal bool m_bShowOD = true;
        [JsonProperty(PropertyName = "ShowAR")]
        internal bool m_bShowAR = true;
        [JsonProperty(PropertyName = "OsuSongsFolderPath")]
        internal string m_sOsuSongsFolderPath = "";
        [JsonProperty(PropertyName = "NpText")]
        internal string m_sNpText = "@{user} Map: {map} Link: {link}";
        [JsonProperty(PropertyName = "TimeoutText")]
        internal string m_sTimeoutText = "/w {user} FeelsRIPMan you got a timeout for {secs}s";
        [JsonProperty(PropertyName = "PermissionText")]
        internal string m_sPermissionText = "@{user} You are now permitted to post links for {secs}s!";
        [JsonProperty(PropertyName = "NotPermittedText")]
        internal string m_sNotPermittedText = "@{user} You are not permitted to post any Links in the Chat. You will recieve a timeout of {secs}s!";
        /// <summary>
        /// Starts at 1, the same default ConfigV1 uses, so an unset value stays the same across
        /// conversion.
        /// </summary>
        [JsonProperty(PropertyName = "TimeoutTime")]
        internal int m_iTimeoutTime = 1;
        [JsonProperty(PropertyName = "WhiteListedUsers")]
        internal List<string> m_lsWhiteList = new List<string>();
        [JsonProperty(PropertyName = "BlacklistedWords")]
        internal List<string> m_lsBlacklist = new List<string>();
        [JsonProperty(PropertyName = "Quotes")]
        internal List<string> m_lsQuote = new List<string>();
        [JsonProperty(PropertyName = "Commands")]
        internal ObservableCollection<Command.Command> m_lxCommands = new ObservableCollection<Command.Command>();
        [JsonProperty(PropertyName = "KeyCounterDesign")]
        internal KeyCounterDesignSettings m_xKeyCounterDesignSettings = new KeyCounterDesignSettings();
        [JsonProperty(PropertyName = "ErrorCollection")]
        internal bool m_bErrorCollection = true;
        [JsonProperty(PropertyName = "ChangelogHost")]
        internal string m_sChangelogHost = "changelog.example";
        [JsonProperty(PropertyName = "UpdateUrl")]
        internal string m_sUpdateUrl = "https://updates.example/updater/";
        [JsonProperty(PropertyName = "LinkPermittedUser")]
        internal List<PermanentUserInfo> m_lxLinkPermittedUser = new List<PermanentUserInfo>();
        /// <summary>
        /// Without JsonProperty this internal list is left out of serialization, so its entries
        /// exist only in memory and start empty on every load.
        /// </summary>
        internal List<UserInfo> m_lxTempLinkPermittedUser = new List<UserInfo>();
    }

    /// <summary>
    /// Holds nine System.Drawing.Color values. Since it does not derive from Config, it has no
    /// ConvertConfig and nothing in this class maps it into ConfigV2.
    /// </summary>
    class AddonConfigV1
    {
        internal Color m_xPlayingTextColor;
        internal Color m_xLblKpsBackColor;
        internal Color m_xLblTotalBackColor;
        internal Color m_xKeyCounterButtonBackColor;
        internal Color m_xKeyCounterSettingsPreviewPanelBackColor;
        internal Color m_xPnlInfoBackColor;
        internal Color m_xLblKpsForeColor;
        internal Color m_LblTotalForeColor;
        internal Color m_xKeyCounterButtonForeColor;
    }
}
