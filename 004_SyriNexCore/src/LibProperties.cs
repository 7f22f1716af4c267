/*
 * Where the library lives: its crash reports are written beside it.
 */
namespace SyriNex.Core
{
	public static class LibProperties
	{
		/// <summary>
		/// The folder of the program that loaded the library, ending in a separator.
		/// </summary>
		public static readonly string LibExecutivePath = AppContext.BaseDirectory;
	}
}
