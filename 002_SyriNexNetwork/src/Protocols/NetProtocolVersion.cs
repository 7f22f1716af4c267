using Newtonsoft.Json;

namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// Die für das Protokoll benötigten Informationen.
    /// </summary>
    [JsonObject("VersionInfo")]
    internal class NetProtocolVersion
    {
        /// <summary>
        /// Die Version des Protokols.
        /// </summary>
        [JsonProperty(nameof(NetProtocolVersion.Version))]
        internal int Version;
        /// <summary>
        /// Die AD des Client.
        /// </summary>
        [JsonProperty(nameof(NetProtocolVersion.AD))]
        internal string AD;
        /// <summary>
        /// Reserved.
        /// </summary>
        [JsonProperty(nameof(NetProtocolVersion.Reserve))]
        internal object Reserve;
        /// <summary>
        /// Das Timeout.
        /// </summary>
        [JsonProperty(nameof(NetProtocolVersion.Timeout))]
        internal int Timeout;
    }
}
