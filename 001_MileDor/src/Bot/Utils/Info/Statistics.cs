/*
 * Keeps seven usage counters that Newtonsoft.Json reads and writes under the readable names in the
 * JsonProperty attributes. AddToStatistics lets one set of counts be added onto another.
 */
using Newtonsoft.Json;

namespace MileDor.Bot.Utils.Info
{
    [JsonObject]
    class Statistics
    {
        /// <summary>
        /// The attribute makes Newtonsoft.Json include this internal field, which it would
        /// otherwise skip.
        /// </summary>
        [JsonProperty(PropertyName = "Banned Users")]
        internal ulong m_iUsersBanned = 0;

        [JsonProperty(PropertyName = "Banned Users for bad wording")]
        internal ulong m_iUsersBannedForBadWords = 0;

        [JsonProperty(PropertyName = "Banned Users for permission")]
        internal ulong m_iUsersBannedForPermissions = 0;

        [JsonProperty(PropertyName = "Used custom commands")]
        internal ulong m_iUsedCustomCommands = 0;

        [JsonProperty(PropertyName = "Used !np")]
        internal ulong m_iUsedNowPlaying = 0;

        [JsonProperty(PropertyName = "Used !help")]
        internal ulong m_iUsedHelp = 0;

        [JsonProperty(PropertyName = "Used !quote")]
        internal ulong m_iUsedQuote = 0;

        /// <summary>
        /// Adds each of the argument's counters onto the matching counter here and leaves the
        /// argument unchanged. For example, 4 help uses here plus 3 there gives 7. In the default
        /// unchecked context, a sum past ulong's maximum wraps around.
        /// </summary>
        internal void AddToStatistics(Statistics xStatisticToAdd)
        {
            this.m_iUsedCustomCommands += xStatisticToAdd.m_iUsedCustomCommands;
            this.m_iUsedHelp += xStatisticToAdd.m_iUsedHelp;
            this.m_iUsedNowPlaying += xStatisticToAdd.m_iUsedNowPlaying;
            this.m_iUsedQuote += xStatisticToAdd.m_iUsedQuote;
            this.m_iUsersBanned += xStatisticToAdd.m_iUsersBanned;
            this.m_iUsersBannedForBadWords += xStatisticToAdd.m_iUsersBannedForBadWords;
            this.m_iUsersBannedForPermissions += xStatisticToAdd.m_iUsersBannedForPermissions;
        }
    }
}
