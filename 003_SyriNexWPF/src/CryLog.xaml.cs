using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SyriNex.WPF
{
    /// <summary>
    /// The CryLog class. (UserControl)
    /// </summary>
    public partial class CryLog : UserControl
    {
        [Description("Maxentrycount")]
        [Category("Options")]
        public int MaxEntryCount { get; set; }
        [Description("Show Time")]
        [Category("Options")]
        public bool ShowTime
        {
            get
            {
                if (TimeStampLabel.Visibility != Visibility.Visible)
                    return false;
                else
                    return true;
            }

            set
            {
                // Time
                if (value == false)
                    TimeStampLabel.Visibility = Visibility.Collapsed;

                else
                    TimeStampLabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The Entry prefix for the description.
        /// </summary>
        public EDescriptionImages ImageStatus
        {
            set
            {
                try
                {
                    switch (value)
                    {
                        //None
                        case EDescriptionImages.NONE:
                            {
                                this.DescriptionImage.Source = null;
                                this.DescriptionImageBorder.Visibility = Visibility.Collapsed;

                                break;
                            }

                        //Error
                        case EDescriptionImages.ERROR:
                            {
                                if (LibProperties.xError is null)
                                    throw new Exception("Please prepare the LibImages first, you can do that by calling SyriNex.SyriNexSettings.PrepareImages()");

                                this.DescriptionImage.Source = LibProperties.xError;
                                this.DescriptionImageBorder.Visibility = Visibility.Visible;

                                break;
                            }

                        default: break;
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The CryLog (Default) Constructor.
        /// </summary>
        public CryLog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add an entry to the log.
        /// </summary>
        /// <param name="sName">The entry (Header) name.</param>
        /// <param name="sDescription">The entry description.</param>
        /// <param name="eLogStatus">The entry status.</param>
        /// <param name="bLogDate">Set to True to write the date.</param>
        public async Task AddEntry(string sName, string sDescription , ELogStatus eLogStatus = ELogStatus.DEFAULT, bool bLogDate = false)
        {
            try
            {
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                        LogEntryStackPanel.Children.Insert(0, new CryLogEntry(sName, sDescription, eLogStatus, true, bLogDate) { VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Stretch });

                        // Limitate it ?
                        if (MaxEntryCount != 0 && LogEntryStackPanel.Children.Count > MaxEntryCount)
                            LogEntryStackPanel.Children.RemoveAt(MaxEntryCount);
                }));
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Add an entry to the log.
        /// </summary>
        /// <param name="xLogInfo">The Log Entry Information.</param>
        /// <param name="bLogDate">Set to True to write the date.</param>
        public async Task AddEntry(LogInfo xLogInfo, bool bLogDate = false)
        {
            try
            {
                await AddEntry(xLogInfo.sName, xLogInfo.sDescription, xLogInfo.eStatus, bLogDate);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Add an entry to the log without the timestamp.
        /// </summary>
        /// <param name="sName">The entry (Header) name.</param>
        /// <param name="sDescription">The entry description.</param>
        /// <param name="eLogStatus">The entry status.</param>
        public async Task AddEntryWithoutTimeStamp(string sName, string sDescription, ELogStatus eLogStatus = ELogStatus.DEFAULT)
        {
            try
            {
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                        LogEntryStackPanel.Children.Insert(0, new CryLogEntry(sName, sDescription, eLogStatus, false, false) { VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Stretch });

                        // Limitate it ?
                        if (MaxEntryCount != 0 && LogEntryStackPanel.Children.Count > MaxEntryCount)
                            LogEntryStackPanel.Children.RemoveAt(MaxEntryCount);
                }));
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Add entrys to the log without the timestamp.
        /// </summary>
        /// <param name="axEntrysToAdd">The Log Entrys to add.</param>
        public async Task AddEntryWithoutTimeStamp(LogInfo[] axEntrysToAdd)
        {
            try
            {
                foreach(LogInfo xLogInfo in axEntrysToAdd)
                {
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                            LogEntryStackPanel.Children.Insert(0, new CryLogEntry(xLogInfo.sName, xLogInfo.sDescription, xLogInfo.eStatus, false, false) { VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Stretch });

                            // Limitate it ?
                            if (MaxEntryCount != 0 && LogEntryStackPanel.Children.Count > MaxEntryCount)
                                LogEntryStackPanel.Children.RemoveAt(MaxEntryCount);
                    }));
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
