/*
 * Base of every entry that a log shows (CryLogEntry, or a custom one handed to FlyinLog.AddEntry):
 * a UserControl with the Caption it is known by.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyriNex.WPF
{
    public class LogEntry : UserControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(LogEntry), new PropertyMetadata(""));

        /// <summary>
        /// The header of the entry.
        /// </summary>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
    }
}
