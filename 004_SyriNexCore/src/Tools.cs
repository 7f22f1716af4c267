/*
 * Small helpers shared by the library and its callers.
 */
namespace SyriNex.Core
{
	public static class Tools
	{
		/// <summary>
		/// The time as text that is fit for a file name: no ':' or '/' in it.
		/// </summary>
		public static string ToValidFilenameTime(this DateTime xTime)
		{
			return xTime.ToString("yyyy-MM-dd_HH-mm-ss");
		}
	}
}
