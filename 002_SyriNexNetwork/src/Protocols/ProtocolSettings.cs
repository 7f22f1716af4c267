namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// Controls the progression of data transmission.
    /// </summary>
    public static class ProtocolSettings
    {
        /// <summary>
        /// Call the DataTransmission delegate in registered functions.
        /// </summary>
        public static bool CallDataTransfer = true;
        /// <summary>
        /// Allow empty data transfer. 
        /// </summary>
        public static bool AllowEmptySends = false;
    }
}
