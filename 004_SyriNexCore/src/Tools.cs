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

		/// <summary>
		/// Checks that the text is a colour a brush can be made of: an optional '#' and then 6 (RRGGBB)
		/// or 8 (AARRGGBB) hex digits. The message tells what is wrong, and is empty when it is valid.
		/// </summary>
		public static (bool bValid, string sMessage) ValidateStringToHexBrush(string sHex)
		{
			bool bValid = ValidateStringToHexBrush(sHex, out string sMessage);
			return (bValid, sMessage);
		}

		public static bool ValidateStringToHexBrush(string sHex, out string sMessage)
		{
			string sDigits = (sHex ?? "").Trim();
			if (sDigits.StartsWith('#'))
				sDigits = sDigits.Substring(1);

			if (sDigits.Length != 6 && sDigits.Length != 8)
			{
				sMessage = "The colour has to be 6 (RRGGBB) or 8 (AARRGGBB) hex chars long, the # is optional.";
				return false;
			}
			foreach (char c in sDigits)
			{
				if (!Uri.IsHexDigit(c))
				{
					sMessage = $"'{c}' is not a hex char (0-9, A-F).";
					return false;
				}
			}
			sMessage = "";
			return true;
		}

		/// <summary>
		/// Turns a colour that ValidateStringToHexBrush accepted into the full form #AARRGGBB: the '#'
		/// is put in front, and a colour without alpha gets FF (fully opaque).
		/// </summary>
		public static void CompleteHexBrush(ref string sHex)
		{
			string sDigits = sHex.Trim().TrimStart('#');
			if (sDigits.Length == 6)
				sDigits = "FF" + sDigits;
			sHex = "#" + sDigits;
		}

		/// <summary>
		/// The text between the first cStart and the next cEnd after it, both left out; empty when
		/// either is missing.
		/// </summary>
		public static string GetStringPart(this string sText, char cStart, char cEnd)
		{
			int iStart = sText.IndexOf(cStart);
			if (iStart < 0)
				return "";
			int iEnd = sText.IndexOf(cEnd, iStart + 1);
			if (iEnd < 0)
				return "";
			return sText.Substring(iStart + 1, iEnd - iStart - 1);
		}
	}
}
