using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaktionslogik für FlyinLog.xaml
    /// </summary>
    public partial class FlyinLog : UserControl
    {
        #region ...properties
        [Description("Maxentrycount")]
        [Category("Options")]
        public int MaxEntryCount { get; set; } = 5;

        #endregion ...properties

        public FlyinLog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add a <see cref="CryLogEntry"/> to the <see cref="FlyinLog"/>
        /// </summary>
        /// <param name="sName">Name of the Log</param>
        /// <param name="sDescription">Description of the Log</param>
        /// <param name="eLogStatus">Type of Log <see cref="ELogStatus"/></param>
        /// <param name="bLogDate">Bool if a date should also be shown</param>
        /// <returns></returns>
        public async Task AddEntry(string sName, string sDescription, ELogStatus eLogStatus = ELogStatus.DEFAULT, bool bLogDate = false)
        {
            try
            {
                // UI Thread waiting and & async
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Creating a new CryLogEntry
                    CryLogEntry xEntry = new CryLogEntry(sName, sDescription, eLogStatus, true, bLogDate);

                    AddPropertiesToEntry(xEntry);

                    AddAnimationToEntry(xEntry);

                    // Inserting the new log as the first child
                    StackBody.Children.Insert(0, xEntry);

                    // Ensure there are only the configured maximum of entries shown
                    EnsureCount();
                }));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Add a custom <see cref="LogEntry"/> to the <see cref="FlyinLog"/>
        /// </summary>
        /// <param name="xEntry">custom log entry</param>
        /// <returns></returns>
        public async Task AddEntry(LogEntry xEntry)
        {
            try
            {
                // UI Thread waiting and & async
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    AddPropertiesToEntry(xEntry);

                    AddAnimationToEntry(xEntry);

                    //Inserting the new log as the first child
                    StackBody.Children.Insert(0, xEntry);

                    // Ensure there are only the configured maximum of entries shown
                    EnsureCount();
                }));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Checks if there are more entries in the <see cref="StackBody"/> than given in <see cref="MaxEntryCount"/>, and if so deletes them (first deletes now)
        /// </summary>
        private void EnsureCount()
        {
            if (MaxEntryCount != 0 && StackBody.Children.Count > MaxEntryCount)
            {
                StackBody.Children[MaxEntryCount].MouseEnter -= FlyinLog_MouseEnter;
                StackBody.Children[MaxEntryCount].MouseLeave -= FlyinLog_MouseLeave;

                StackBody.Children.RemoveAt(MaxEntryCount);
            }
        }

        /// <summary>
        /// <paramref name="xEntry"/> the <see cref="UIElement"/> to which properties should be added
        /// </summary>
        private void AddPropertiesToEntry(LogEntry xEntry)
        {
            // Initial Properties and attaching events
            xEntry.VerticalAlignment = VerticalAlignment.Top;
            xEntry.HorizontalAlignment = HorizontalAlignment.Stretch;
            xEntry.MouseEnter += FlyinLog_MouseEnter;
            xEntry.MouseLeave += FlyinLog_MouseLeave;
            xEntry.Margin = new Thickness(1, 2, 1, 2);
            xEntry.Width = Width - (Margin.Left + Margin.Right);
        }

        /// <summary>
        /// Adds the animation to a <see cref="LogEntry"/>
        /// </summary>
        /// <param name="xEntry">The <see cref="LogEntry"/> which animation should be set</param>
        /// <param name="bToRight">Bool for the direction of the animation</param>
        private void AddAnimationToEntry(LogEntry xEntry, bool bToRight = true)
        {
            xEntry.BeginAnimation(StackPanel.MarginProperty, null);

            // Animation for first entry
            ThicknessAnimationUsingKeyFrames xAnimation = new ThicknessAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(bToRight ? 3000 : 0)};

            xAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(xEntry.Margin, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
            xAnimation.KeyFrames.Add(new SplineThicknessKeyFrame(new Thickness((bToRight ? xEntry.Width - 10 : 3), xEntry.Margin.Top, xEntry.Margin.Right, xEntry.Margin.Bottom),

                                                               KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(250))));

            xEntry.BeginAnimation(StackPanel.MarginProperty, xAnimation);
        }

        private void FlyinLog_MouseEnter(object sender, MouseEventArgs e)
        {
            AddAnimationToEntry((LogEntry)sender, false);
        }

        private void FlyinLog_MouseLeave(object sender, MouseEventArgs e)
        {
            AddAnimationToEntry((LogEntry)sender);
        }
    }
}
