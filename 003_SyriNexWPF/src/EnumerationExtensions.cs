/*
 * Sorts strings so that runs of digits compare by numeric value rather than character by
 * character, leaving the strings themselves unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyriNex.WPF {
    public static class EnumerationExtensions {
        public static IEnumerable<string> CustomSort(this IEnumerable<string> lsList) {
            if (lsList.Count() == 0) {
                return new List<string>();
            }

            var iMax = lsList.Select(s => s.Length).Max();

            // Padding each digit run to the longest string's length gives numbers equal width,
            // e.g. "a9","a10" become "a009","a010", so a9 sorts first; the result is lazily
            // evaluated.
            var lsOut = (from s in lsList select new { OrgStr = s, SortStr = Regex.Replace(s, @"\d+", m => m.Value.PadLeft(iMax, '0')) }).OrderBy(x => x.SortStr).Select(x => x.OrgStr);
            return lsOut;
        }
    }
}
