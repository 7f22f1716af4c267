using System;
using System.Windows;
using System.Windows.Controls;

namespace SyriNex.WPF
{
    /// <summary>
    /// <para>The Changelog class will create a changelog for your app and ensure that your changelog is working.</para>
    /// </summary>
    public partial class Changelog : UserControl
    {
        public Changelog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Give manually an update and display it. 
        /// For update pushed by the updater, use the overload.
        /// </summary>
        public void AddEntry(string sVersion, string sInfo, ChangelogEntryType eEntryType, bool bStartExpended = false)
        {
            try
            {
                ChangelogEntryStackpanel.Children.Add(new ChangelogEntry(sVersion, sInfo, eEntryType, bStartExpended));
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Give manually an update and display it. 
        /// For update pushed by the updater, use the overload.
        /// </summary>
        public void AddEntry(string sVersion, string sInfo, bool bStartExpended = false)
        {
            try
            {
                ChangelogEntryStackpanel.Children.Add(new ChangelogEntry(sVersion, sInfo, bStartExpended));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Give manually an update and display it.
        /// To use with an update pushed by an updater.
        /// </summary>
        public void AddEntry(Version vVersion, string sInfo, bool bStartExpended = false)
        {
            try
            {
                ChangelogEntryStackpanel.Children.Add(new ChangelogEntry(vVersion, sInfo, bStartExpended));
            }
            catch
            {
                throw;
            }
        }

        public void RemoveAll()
        {
            try
            {
                ChangelogEntryStackpanel.Children.RemoveRange(0, ChangelogEntryStackpanel.Children.Count);
            }
            catch
            {
                throw;
            }
        }
    }
}
