using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SyriNex.WPF
{
    /// <summary>
    /// The CryProgressionLog WPF Control.
    /// </summary>
    public partial class CryProgressionLog : UserControl
    {
        /// <summary>
        /// The max of entrys per log. (Filtering old entrys per amount).
        /// </summary>
        [Description("Maxentrycount")]
        [Category("Options")]
        public int MaxEntryCount { get; set; }

        /// <summary>
        /// The CryProgressionLog Default Constructor.
        /// </summary>
        public CryProgressionLog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add an CryProgressionLogEntry to the Body.
        /// </summary>
        public CryProgressionLogEntry AddEntry(string sTaskName, string sTaskInfo = "")
        {
            CryProgressionLogEntry xEntry;
            try
            {
                // Should this run in the UI thread ?
                if (Dispatcher.CheckAccess() is false)
                {
                    xEntry = null;
                    // Invoke in the UI thread and wait!
                    Dispatcher.BeginInvoke(new Action(() => { xEntry = AddEntry(sTaskName, sTaskInfo); }))
                        .Wait();

                    return xEntry;
                }
                                
                // Return the Object.
                try
                {
                    return GetEntry(sTaskName, sTaskInfo);
                }
                catch(Exception exc)
                {
                    CryMessagebox.Create(exc.Message);
                    throw;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Add a simple entry.
        /// </summary>
        /// <param name="sInfo"></param>
        /// <param name="sDescription"></param>
        /// <param name="eLogStatus"></param>
        public async void AddEntry(string sInfo, string sDescription, ELogStatus eLogStatus = ELogStatus.DEFAULT)
        {
            try
            {
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    LogBody.Children.Insert(0, new CryLogEntry(sInfo, sDescription, eLogStatus, true, false) { VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Stretch });

                    // Limitate it ?
                    if (MaxEntryCount != 0 && LogBody.Children.Count > MaxEntryCount)
                        LogBody.Children.RemoveAt(MaxEntryCount);
                }));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Remove an existing CryProgressionLogEntry.
        /// </summary>
        /// <param name="xEntry">The CryProgressionLogEntry object.</param>
        /// <returns>True if successfull, if something goes wrong it will return False.</returns>
        public bool RemoveEntry(CryProgressionLogEntry xEntry)
        {
            try
            {
                // Check if the entry is a child of the stackpanel.
                if (LogBody.Children.Contains(xEntry) == false)
                    return false;

                // Remove it.
                LogBody.Children.Remove(xEntry);

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Add an CryProgressionLogEntry to the Body.
        /// </summary>
        private CryProgressionLogEntry GetEntry(string sTaskName, string sTaskInfo)
        {
            try
            {
                CryProgressionLogEntry xEntry =
                    new CryProgressionLogEntry()
                    {
                        TaskText = sTaskName,
                        TaskInfoText = sTaskInfo,
                        VerticalAlignment = VerticalAlignment.Top,
                    };

                LogBody.Children.Insert(0, xEntry);

                // Limitate it ?
                if (MaxEntryCount != 0 && LogBody.Children.Count > MaxEntryCount)
                    LogBody.Children.RemoveAt(MaxEntryCount);

                return xEntry;
            }
            catch
            {
                throw;
            }
        }
    }
}
