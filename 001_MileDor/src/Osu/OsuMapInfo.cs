/*
 * Holds a beatmap's difficulty values, IDs and creator as strings, each starting empty.
 */
namespace MileDor.Osu
{
	internal class OsuMapInfo
	{
		internal string sAR = "";
		internal string sHP = "";
		internal string sOD = "";
		internal string sCS = "";

		internal string sBeatmapID = "";
		internal string sBeatmapSetID = "";

		internal string sCreator = "";
	}
}
