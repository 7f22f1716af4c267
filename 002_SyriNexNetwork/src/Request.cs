using Newtonsoft.Json;
using System;

namespace SyriNex.Network
{
    /// <summary>
    /// Describes an request or response to be send.
    /// </summary>
    [JsonObject(nameof(Request))]
    public class Request
    {
        /// <summary>
        /// The internal request ID. Jeder Request hat eine GUID.
        /// </summary>
        [JsonProperty(nameof(ID))]
        internal Guid ID;
        /// <summary>
        /// The state of the request.
        /// </summary>
        internal RequestState State;
        /// <summary>
        /// This is the response, which has a type somewhere down the line.
        /// </summary>
        [JsonProperty(nameof(Response))]
        public object Response;
        /// <summary>
        /// Shows the response data type.
        /// </summary>
        [JsonProperty("Type")]
        public Type ResponseType;
        /// <summary>
        /// The request as text.
        /// </summary>
        [JsonProperty(nameof(Request))]
        public string RequestHeader = "";
        /// <summary>
        /// Es handelt sich beim aktuellen um eine Anfrage.
        /// </summary>
        internal bool IsRequest;
        #region Ctor
        /// <summary>
        /// Hide the default ctor.
        /// </summary>
        internal Request() { }
        /// <summary>
        /// Creates a new request with a string.
        /// </summary>
        /// <param name="RequestHeader"></param>
        public Request(string RequestHeader)
        {
            this.ID = Guid.NewGuid();
            this.RequestHeader = RequestHeader;
        }

        #endregion
        /// <summary>
        /// Liefert die Data als Json.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            try
            {
                return JsonConvert.SerializeObject(this, Formatting.None);
            }
            catch { throw; }
        }
        /// <summary>
        /// Prints out the ID + Header.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{this.ID};{this.RequestHeader}";
        }
    }
}
