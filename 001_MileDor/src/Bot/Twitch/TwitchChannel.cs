/*
 * Newtonsoft.Json data shapes for Twitch responses: a channel, a stream and an error body.
 * JsonProperty binds each field to its JSON key, which lets the serializer fill these non-public
 * fields.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MileDor.Bot.Twitch {
    [JsonObject]
    class TwitchChannel {
        [JsonProperty("mature")]        internal bool bMature;
        /// <summary>
        /// With string defaults, absent keys leave empty strings, but a key sent as JSON null still
        /// sets the field to null.
        /// </summary>
        [JsonProperty("status")]        internal string sStatus = "";
        [JsonProperty("broadcaster_language")]        internal string sBroadcast_Language = "";
        [JsonProperty("broadcaster_software")]        internal string sBroadcast_Software = "";
        [JsonProperty("display_name")]        internal string sDisplayName = "";
        [JsonProperty("game")]        internal string sGame = "";
        [JsonProperty("language")]        internal string sLanguage = "";
        [JsonProperty("_id")]        internal int ID;
        [JsonProperty("broadcaster_login")]        internal string sName = "";
        /// <summary>
        /// Nullable, so an absent or null timestamp stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("created_at")]        internal DateTime? xCreatedAt;
        [JsonProperty("updated_at")]        internal DateTime? xUpdatedAt;
        [JsonProperty("logo")]        internal string sLogoLink = "";
        [JsonProperty("video_banner")]        internal string sVideoBannerLink = "";
        [JsonProperty("profile_banner")]        internal string sProfileBannerLink = "";
        [JsonProperty("partner")]        internal bool bPartner;
        [JsonProperty("_links")]        internal Dictionary<string, string> dicLinks = new Dictionary<string, string>();
        /// <summary>
        /// An absent key leaves 0, while an explicit null gives null.
        /// </summary>
        [JsonProperty("delay")]        internal int? iDelay = 0;
        [JsonProperty("views")]        internal int iViews;
        [JsonProperty("followers")]        internal int iFollower;

        public override string ToString() {
            // Lines are separated by \n, so ID 5, name x, no partner and 10 views give
            // 'ID:5;\nDisplayname:x;\nPartner:False;\nView_Count:10'.
            return string.Format("ID:{0};\nDisplayname:{1};\nPartner:{2};\nView_Count:{3}", ID, sDisplayName, bPartner, iViews);
        }
    }

    [JsonObject]
    class TwitchStream {

        [JsonProperty("id")]        internal string sID = "";
        [JsonProperty("display_name")]        internal string sUserID = "";
        [JsonProperty("game_id")]        internal string sGameID = "";
        [JsonProperty("title")]        internal string sTitle = "";
        [JsonProperty("broadcaster_language")]        internal string sLanguage = "";
        [JsonProperty("thumbnail_url")]        internal string sThumbnailLink = "";
        /// <summary>
        /// Tag IDs are read from GUID strings. An absent key keeps the empty array.
        /// </summary>
        [JsonProperty("tag_ids")]        internal Guid[] axTagIDs = new Guid[0];
        [JsonProperty("started_at")]        internal DateTime? xStartTime;
        [JsonProperty("is_live")]        internal bool bIsLive;
    }

    [JsonObject]
    class TwitchError {
        [JsonProperty("error")]        internal string sErrorType = "";
        [JsonProperty("message")]        internal string sErrorMessage = "";
        /// <summary>
        /// The numeric status is converted to the HttpStatusCode enum, so 404 becomes NotFound.
        /// </summary>
        [JsonProperty("status")]        internal System.Net.HttpStatusCode eErrorCode;

        public override string ToString() {
            return string.Format("Error:{0};\nStatusCode:{1};\nMessage:{2}", sErrorType, eErrorCode, sErrorMessage);
        }
    }
}
