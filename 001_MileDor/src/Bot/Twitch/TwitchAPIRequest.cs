/*
 * Holds one queued Twitch lookup: its parameter and kind, fixed at construction, plus Result,
 * StatusCode and APIState. RestClient's loop fills these in under a lock on the object while the
 * caller polls. A new request starts PENDING, with StatusCode Unused and a null Result.
 */
using System.Net;

namespace MileDor.Bot.Twitch
{
    internal class TwitchAPIRequest
    {
        #region Attributes

        internal dynamic Result = null;

        internal string RequestParameter { get; private set; } = null;
        internal RequestType RequestType { get; private set; }
        internal HttpStatusCode StatusCode = HttpStatusCode.Unused;
        internal ETwitchAPIState APIState = ETwitchAPIState.PENDING;

        #endregion

        internal TwitchAPIRequest(string sRequestParameter, RequestType eRequestType)
        {
            try
            {
                this.RequestParameter = sRequestParameter;
                this.RequestType = eRequestType;
            }
            catch
            {
                throw;
            }
        }
    }

}
