/*
 * Holds the parsed body of a Twitch API reply, a data array and a cursor string, which RestClient
 * fills with JsonConvert.PopulateObject. The constructor swaps in an empty array typed after the
 * request kind, and throws NotImplementedException for any kind other than user, channel or
 * stream.
 */
using Newtonsoft.Json;

namespace MileDor.Bot.Twitch
{
    internal class Data
    {
        [JsonProperty("Data")]
        internal dynamic[] axData = new dynamic[0];

        [JsonProperty("cursor")]
        internal string sCursor = "";

        internal Data(RequestType eRequestType)
        {
            switch (eRequestType)
            {
                case RequestType.USER:
                    axData = new TwitchUser[0];
                    break;
                case RequestType.CHANNEL:
                    axData = new TwitchChannel[0];
                    break;
                case RequestType.STREAM:
                    axData = new TwitchStream[0];
                    break;

                default:
                    throw new System.NotImplementedException("This functionality is not implemented jet.");
            }
        }

        
    }
}
