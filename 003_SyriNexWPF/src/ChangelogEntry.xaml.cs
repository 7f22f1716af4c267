using SyriNex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for ChangelogEntry.xaml
    /// </summary>
    partial class ChangelogEntry : UserControl
    {
        /// <summary>
        /// Constructor of a Changelog entry with all its modifications.
        /// </summary>
        /// <param name="sVersion">Version string. E.g.: Version 1.2.1</param>
        /// <param name="sInfo">The sub information of all the modifications that were done. E.g.: "Entry 1~/Entry 2~/Entry 3"</param>
        /// <param name="bStartExtended">Decide if the expander will be expanded by default. Otherwise it will have to be expand by hand by the user</param>
        internal ChangelogEntry(string sVersion, string sInfo, bool bStartExtended = false)
        {
            InitializeComponent();
            this.Title.Text = sVersion;

            string[] sInfoStrings = sInfo.Split(new string[] { "~/" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < sInfoStrings.Count(); i++)
            {
                var eType = _GetChangelogEntryType(ref sInfoStrings[i]);

                SubInfoStackpanel.Children.Add(new SyriNex.WPF.ChangelogSupEntry(sInfoStrings[i], eType));
            }

            if (bStartExtended)
            {
                ExpanderIcon.Text = "-";
                SubInfoStackpanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Constructor of a Changelog entry with all its modifications.
        /// </summary>
        /// <param name="vVersion">Version E.g.: Version("1.2.1")</param>
        /// <param name="sInfo">The sub information of all the modifications that were done. E.g.: "Entry 1~/Entry 2~/Entry 3"</param>
        /// <param name="bStartExtended">Decide if the expander will be expanded by default. Otherwise it will have to be expand by hand by the user</param>
        internal ChangelogEntry(Version vVersion, string sInfo, bool bStartExtended = false) : this(vVersion.ToString(), sInfo, bStartExtended) { }

        /// <summary>
        /// Constructor of a Changelog entry with all its modifications.
        /// </summary>
        /// <param name="sVersion">Version string. E.g.: Version 1.2.1</param>
        /// <param name="sInfo">The sub information of all the modifications that were done. E.g.: "Entry 1~/Entry 2~/Entry 3"</param>
        /// <param name="eEntryType">The type of all the entries that will be defined</param>
        /// <param name="bStartExtended">Decide if the expander will be expanded by default. Otherwise it will have to be expand by hand by the user</param>
        internal ChangelogEntry(string sVersion, string sInfo, ChangelogEntryType eEntryType, bool bStartExtended = false)
        {
            InitializeComponent();
            this.Title.Text = sVersion;

            string[] sInfoStrings = sInfo.Split(new string[] { "~/" }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < sInfoStrings.Count(); i++)
            {
                SubInfoStackpanel.Children.Add(new SyriNex.WPF.ChangelogSupEntry(sInfoStrings[i], eEntryType));
            }

            if (bStartExtended)
            {
                ExpanderIcon.Text = "-";
                SubInfoStackpanel.Visibility = Visibility.Visible;
            }
        }

        ChangelogEntryType _GetChangelogEntryType(ref string sInput)
        {
            try
            {
                if (sInput.Contains("[|") && sInput.Contains("|]"))
                {
                    int iChangelogTypeStartIndex = sInput.IndexOf("[|") + 2;
                    int iChangelogTypeEndIndex = sInput.IndexOf("|]");
                    if (iChangelogTypeEndIndex <= iChangelogTypeStartIndex)
                        throw new Exception("The ChangelogEntryType declaration in the info is wrong. It should be used as [|ChangelogEntryType|]");

                    string sChangelogType = sInput.Substring(iChangelogTypeStartIndex, iChangelogTypeEndIndex - iChangelogTypeStartIndex);
                    //Remove the information of the type from the string
                    sInput = sInput.Remove(iChangelogTypeStartIndex - 2, iChangelogTypeEndIndex - iChangelogTypeStartIndex + 4);

                    foreach (ChangelogEntryType type in Enum.GetValues(typeof(ChangelogEntryType)))
                    {
                        if(type.ToString() == sChangelogType)
                        {
                            return type;
                        }
                    }
                }

                return ChangelogEntryType.Default;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        #region ChangelogEvents
        private void ExpanderIcon_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ExpanderIcon.Text == "+")
            {
                ExpanderIcon.Text = "-";
                SubInfoStackpanel.Visibility = Visibility.Visible;
            }
            else
            {
                ExpanderIcon.Text = "+";
                SubInfoStackpanel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
