/*
 * Maps one user record from a Twitch users reply onto fields through Json.NET. Fields keep their
 * empty, zero or null defaults when the JSON leaves a value out, or when RestClient's settings
 * skip a null. RestClient finds the record for each request by comparing sLoginName. ToString
 * lists ID, login, display name, type, partner type and view count, each followed by a semicolon,
 * one per line.
 */
using System;
using Newtonsoft.Json;

namespace MileDor.Bot.Twitch
{
    [JsonObject]
    internal class TwitchUser
    {
        #region API Format

        [JsonProperty("login")]
        internal string sLoginName = "";
        [JsonProperty("id")]
        internal int ID = 0;
        [JsonProperty("display_name")]
        internal string sDisplayName = "";
        [JsonProperty("type")]
        internal string sType = "";
        [JsonProperty("broadcaster_type")]
        internal string sPartnerType = "";
        [JsonProperty("description")]
        internal string sDescription = "";
        [JsonProperty("profile_image_url")]
        internal string sProfileImageLink = "";
        [JsonProperty("offline_image_url")]
        internal string sOfflineImageLink = "";
        [JsonProperty("view_count")]
        internal int iViewCount = 0;
        [JsonProperty("created_at")]
        internal DateTime? xCreatedAt = null;
        #endregion

        public override string ToString()
        {
            return string.Format(
                "ID:{0};\nLogin:{1};\nDisplayname:{2};\nType:{3};\nPartnertype:{4};\nView_Count:{5}",
                this.ID, this.sLoginName, this.sDisplayName, this.sType, this.sPartnerType, this.iViewCount);
        }
    }
}
