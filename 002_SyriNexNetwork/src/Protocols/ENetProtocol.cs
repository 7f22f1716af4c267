namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// List of protocol and transfer standards
    /// </summary>
    public enum ENetProtocol
    {
        UNKNOWN = 1,
        /// <summary>
        /// Base network standard
        /// Normal version - v1.0
        /// </summary>
        V1_0 = 100,
        
        /// <summary>
        /// Introduced file transfer
        /// v1.0 + v1.1 - Only normal version
        /// </summary>
        V1_1 = 110,

        /// <summary>
        /// Added encryption ability.
        /// v1.0 + v1.1 + v2.0 - Both versions
        /// </summary>
        V2_0 = 200,

        /// <summary>
        /// The names the updater and the bot ask for: both speak v2.0.
        /// </summary>
        MD_TCP_STRING_BASE = V2_0,
        DORDATOR = V2_0
    }
}
