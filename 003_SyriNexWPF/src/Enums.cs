/*
 * Declares the small enums the library shares for changelog entries, check state, log status,
 * description images, explorer selection, and graph sorting and evaluation.
 */
using System;

namespace SyriNex.WPF {
    public enum ChangelogEntryType {
        Fix,
        Enhancement,
        Improvement,
        Added,
        Removed,
        Updated,
        Default
    }
    public enum CheckState {
        Checked,
        Unchecked
    }
    public enum ELogStatus {
        DEFAULT,
        ERROR,
        WARNING
    }
    public enum EDescriptionImages {
        NONE,
        ERROR
    }
    public enum EStatus {
        Known,
        Unknown,
        Neutral
    }
    public enum ExplorerRules {
        AllowFolderSelection,
        AllowFileSelection,
        AllowMultiSelect
    }
    public enum GraphSortRule {
        SortByX,
        SortByY,
        None
    }

    /// <summary>
    /// None is 0 and AutoAdjustMinMax is 1, so a rule combined by bitwise OR can be tested with
    /// HasFlag.
    /// </summary>
    [Flags]
    public enum GraphEvaluationRule {
        None,
        AutoAdjustMinMax = 1
    }
}
