/*
 * Models one changelog version as an expandable entry whose lines are parsed from a single tagged
 * string. The second constructor splits the description on "~/", strips an optional [|Type|] tag
 * from each piece and stores the remaining text with its ChangelogEntryType as a
 * ChangelogItemInfo. ExtendCommand toggles IsExtended, and property changes go through SetProperty
 * from CryBaseModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SyriNex.WPF
{
    public class ChangelogItem : CryBaseModel
    {
        #region Properties
        private Version _version;
        public Version Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        private bool _isExtended = false;
        public bool IsExtended
        {
            get => _isExtended;
            set => SetProperty(ref _isExtended, value);
        }

        private Visibility _visibility = Visibility.Visible;
        public Visibility Visibility
        {
            get => _visibility;
            set => SetProperty(ref _visibility, value);
        }

        public ObservableCollection<ChangelogItemInfo> Infos { get; set; } = new ObservableCollection<ChangelogItemInfo>();
        #endregion

        #region Commands

        public ICommand ExtendCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless constructor leaves Version unset; the parsing constructor chains here
        /// to get ExtendCommand, built from InvertExtend and a predicate that always returns true.
        /// </summary>
        public ChangelogItem() 
        {
            ExtendCommand = new CryCommand(InvertExtend, () => { return true; });
        }

        public ChangelogItem(Version ver, string description, bool isExtended = false) : this()
        {
            _version = ver ?? throw new ArgumentNullException("No version presented for the created ChangelogItem. This is necessary for several features of the Changelog.");

            // Pieces are split on "~/" with empty ones dropped and whitespace kept, e.g.
            // "[|Fix|]Crash~/~/Added export" gives "[|Fix|]Crash" and "Added export"; description
            // must not be null.
            string[] infos = description.Split(["~/"], StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < infos.Length; i++)
            {
                ChangelogEntryType entryType = _GetChangelogEntryType(ref infos[i]);

                Infos.Add(new ChangelogItemInfo(infos[i], entryType));
            }

            // Assigned to the field, so the setter is bypassed during construction.
            _isExtended = isExtended;
        }

        #endregion

        #region Methods
        private void InvertExtend(object sender)
        {
            IsExtended = !IsExtended;
        }

        /// <summary>
        /// Only the first [|...|] pair is read: for "[|Fix|]Crash", start is 2, end is 5, the name
        /// is "Fix" and Remove(0, 7) leaves "Crash". The tag is stripped even when the name matches
        /// no member, e.g. "[|fix|]x" becomes "x" with Default; an empty tag "[||]" or a "|]"
        /// before the first "[|" throws.
        /// </summary>
        private ChangelogEntryType _GetChangelogEntryType(ref string sInput)
        {
            if (sInput.Contains("[|") && sInput.Contains("|]"))
            {
                int start = sInput.IndexOf("[|") + 2;
                int end = sInput.IndexOf("|]");
                if (end <= start)
                    throw new Exception("The ChangelogEntryType declaration in the info is wrong. It should be used as [|ChangelogEntryType|]");

                string enumS = sInput.Substring(start, end - start);
                sInput = sInput.Remove(start - 2, (end - start) + 4);
                foreach (var x in Enum.GetValues(typeof(ChangelogEntryType)))
                {
                    string? s = Enum.GetName(typeof(ChangelogEntryType), x);
                    if (s == enumS)
                        return (ChangelogEntryType)x;
                }
            }
            return ChangelogEntryType.Default;
        }
        #endregion
    }

    public class ChangelogItemInfo : CryBaseModel
    {
        private string _info = "";
        public string Info
        {
            get => _info;
            set => SetProperty(ref _info, value);
        }

        private ChangelogEntryType _changelogType = ChangelogEntryType.Default;
        public ChangelogEntryType ChangelogType
        {
            get => _changelogType;
            set => SetProperty(ref _changelogType, value);
        }

        public ChangelogItemInfo(string info, ChangelogEntryType changelogType)
        {
            _info = info;
            _changelogType = changelogType;
        }
    }
}
