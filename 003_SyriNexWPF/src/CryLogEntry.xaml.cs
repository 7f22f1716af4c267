/*
 * Builds one log row from a name, a description and a status. The name is also stored as the
 * entry's Caption. Two flags decide whether a timestamp is shown, and the status picks the
 * background colour.
 */
using System;
using System.Security.AccessControl;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaktionslogik für CryLogEntry.xaml
    /// </summary>
    internal partial class CryLogEntry : LogEntry
    {
        internal CryLogEntry(string sName, string sDescription, ELogStatus eLogStatus, bool bLogTime = true, bool bLogDate = false)
        {
            InitializeComponent();
            LogName.Text = Caption = sName;
            LogDescription.Text = sDescription;

            // With both flags the label shows the full date and time, and with only bLogTime it
            // shows the long time string. When bLogTime is false the label is collapsed, whatever
            // bLogDate says.
            if (bLogTime && bLogDate)
            {
                LogTime.Content = string.Format("{0}", Encoding.UTF8.GetString(Encoding.Default.GetBytes(DateTime.Now.ToString())));
            }
            else if (bLogTime)
            {
                LogTime.Content = DateTime.Now.ToLongTimeString();
            }
            else
            {
                LogTime.Visibility = Visibility.Collapsed;
            }

            //Setting up the type of the message
            switch (eLogStatus)
            {
                // Only ERROR and WARNING recolour the border; every other status keeps the
                // background set in XAML.
                case ELogStatus.ERROR:
                    BGInfoBorder.Background = Brushes.Red;
                    break;
                case ELogStatus.WARNING:
                    BGInfoBorder.Background = Brushes.Orange;
                    break;
                default:
                    // Nothing to do here since it would be a default because the XAML dictates no Background
                    break;
            }
        }
    }
}
