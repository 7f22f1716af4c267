/*
 * Declares the three feature types: Respond, Whisper and Timer.
 */
namespace MileDor.Bot.Command
{
	enum EFeatureType
	{
		Respond,
		Whisper,
		Timer
	}
}
