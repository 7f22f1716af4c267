/*
 * Carries one named value for JSON transfer: a name, an untyped payload, a type string and a
 * reserved string, serialized under the property names given in the attributes.
 */
using Newtonsoft.Json;

namespace SyriNex.Network.Protocols
{
    [JsonObject("Data")]
	internal class DataV2_0
	{
		#region JSON Properties
		[JsonProperty("Name")]
		internal string Name;
		[JsonProperty("InnerData")]
		internal object Data;
		[JsonProperty("ReserveData")]
		internal string Reserved;
		[JsonProperty("Type")]
		internal string Type;
		#endregion

		private DataV2_0() { }

		internal DataV2_0(string sName, object xData,string sType, string sReserved)
		{
			try
			{
				Name = sName;
				Data = xData;

				Type = sType;

				Reserved = sReserved;

			}
			catch
			{
				throw;
			}
		}
	}
}
