/*
 * Declares three first-start control styles: Profil, Config and Standard.
 */
namespace MileDor.Bot.Utils.FirstStart
{
	enum StartupControlStyles
	{
		Profil,
		Config,
		Standard
	}
}
