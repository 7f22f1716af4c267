/*
 * Defines the kinds a changelog line can have; ChangelogItem maps a [|Name|] tag in the text to
 * one of these members.
 */
using System.Reflection.Emit;
using System.Windows;

namespace SyriNex.WPF
{
    /// <summary>
    /// Tags are matched against these member names exactly and case-sensitively, so renaming a
    /// member breaks existing tagged text; untagged or unmatched lines get Default.
    /// </summary>
    public enum ChangelogEntryType
    {
        /// <summary>
        /// The default type for <see cref="ChangelogItemInfo"/> objects.Will be displayed as simple white text.
        /// </summary>
        Default,
        /// <summary>
        /// This type is used when the change should be highlighted.
        /// </summary>
        Highlight,
        /// <summary>
        /// This type is used when an issue got resolved. 
        /// </summary>
        Fix,
        /// <summary>
        /// This type is used when a new feature has been added. Displays as set text.
        /// </summary>
        New,
        /// <summary>
        /// This type is used when an existing feature has been improved/changed. Displays as highlighted text.
        /// </summary>
        Change,
        /// <summary>
        /// This type is used when a feature has been removed. Displays as red text.
        /// </summary>
        Remove
    }
}
