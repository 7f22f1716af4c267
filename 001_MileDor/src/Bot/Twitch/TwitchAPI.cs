/*
 * Declares a pending, OK and error state, plus the user, channel and stream request types.
 */
namespace MileDor.Bot.Twitch
{
	enum ETwitchAPIState
	{
		PENDING,
		OK,
		ERROR
	}

	enum RequestType
	{
		USER,
		CHANNEL,
		STREAM
	}
}
