using Newtonsoft.Json;
using System;

namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// Describes the DataV1.0 communication. Every sent data is boxed into this class.
    /// </summary>
    [JsonObject("Data")]
    internal class DataV1_0
    {
        /// <summary>
        /// The name of the data.
        /// </summary>
        [JsonProperty("Name")]
        internal string Name;
        /// <summary>
        /// A diagnostic id.
        /// </summary>
        [JsonProperty("ID")]
        internal Guid ID = Guid.NewGuid();
        /// <summary>
        /// The packed data.
        /// </summary>
        [JsonProperty("InnerData")]
        internal object Data;
        /// <summary>
        /// Allows the transmission of a string.
        /// </summary>
        [JsonProperty("ReserveData")]
        internal string Reserved;
        /// <summary>
        /// Gets or sets the underlying type of the data.
        /// </summary>
		[JsonProperty("Type")]
        internal Type Type;
        /// <summary>
        /// Hide default ctor.
        /// </summary>
        private DataV1_0()
        {
        }
        /// <summary>
        /// Ctor for default serialization.
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="xData"></param>
        /// <param name="xType"></param>
        /// <param name="sReserved"></param>
		internal DataV1_0(string sName, object xData, Type xType, string sReserved)
        {
            try
            {
                this.Name = sName;
                this.Data = xData;
                this.Type = xType;
                this.Reserved = sReserved;
            }
            catch { throw; }
        }
    }
}
