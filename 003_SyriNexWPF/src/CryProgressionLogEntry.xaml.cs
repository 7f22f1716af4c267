/*
 * Shows a task row whose canvas grows across the second grid column in proportion to Value divided
 * by Maximum. Once Value reaches Maximum, the row switches to a green "Finished" state. Text reads
 * and writes and width updates go through the Dispatcher, so callers on other threads can set
 * them. Resizing the control recomputes the width only while the task is still running.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaktionslogik für CryProgressionLogEntry.xaml
    /// </summary>
    public partial class CryProgressionLogEntry : UserControl
    {
        #region ...attributes

        /// <summary>
        /// Starts at 1 so that Value / Maximum has a non-zero divisor before Maximum is ever set.
        /// </summary>
        private double _Maximum = 1;
        private double _Value;
        #endregion ...attributes

        #region ...properties

        [Description("TaskText")]
        [Category("Options")]
        public string TaskText
        {
            get => Dispatcher.Invoke(() => TaskTextBlock.Text);
            set => Dispatcher.Invoke(() => TaskTextBlock.Text = value);
        }

        [Description("InfoText")]
        [Category("Options")]
        public string TaskInfoText
        {
            get => Dispatcher.Invoke(() => InfoTextBlock.Text);
            set => Dispatcher.Invoke(() => InfoTextBlock.Text = value);
        }

        [Description("Maximum")]
        [Category("Options")]
        public double Maximum
        {
            get => _Maximum;
            set
            {
                // A zero or negative value resets the maximum to 1 without redrawing the bar.
                if (value > 0)
                {
                    _Maximum = value;
                    SetProgress();
                }
                else
                {
                    _Maximum = 1;
                }
            }
        }

        [Description("Value")]
        [Category("Options")]
        public double Value
        {
            get => _Value;
            set
            {
                _Value = value;

                // For example, with Maximum 10, a Value of 4 sets the canvas to 40% of the column
                // width, while a Value of 10 or more finishes the task instead.
                if (_Value >= _Maximum)
                    FinishTask();
                else
                    SetProgress();
            }
        }

        #endregion ...properties

        public CryProgressionLogEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Method to calculate and set the progress percentage
        /// </summary>
        private void SetProgress()
        {
            try
            {
                // Uses the column's ActualWidth, which is 0 until layout has measured the grid, so
                // an early call leaves the bar at zero width.
                Dispatcher.Invoke(new Func<double>(() => ProgressCanvas.Width = MainGrid.ColumnDefinitions[1].ActualWidth * (Value / Maximum)));
            }
            catch
            {
                throw;
            }
        }

        private void FinishTask()
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // NaN clears the explicit width, so the Stretch alignment lets the canvas fill
                    // the whole column.
                    ProgressCanvas.Width = double.NaN;
                    ProgressCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
                    TaskTextBlock.Text = "Finished";
                    TaskTextBlock.Foreground = Brushes.LightGreen;
                    InfoTextBlock.Text = "";
                    InfoTextBlock.Visibility = Visibility.Collapsed;
                    ProgressCanvas.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#368A34"));
                }));
            }
            catch
            {
                throw;
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skipped once finished, so a resize does not replace the stretched width with a
            // computed one.
            if (Value < Maximum)
                SetProgress();
        }

        private void MainGrid_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // The context menu items are cleared only when the parent's Tag is "Cry". Any
                // exception is appended to a crash report under the library path instead of
                // propagating.
                if (Parent is FrameworkElement && (string)((FrameworkElement)Parent).Tag == "Cry")
                    ((FrameworkElement)Parent).ContextMenu.Items.Clear();
            }
            catch (Exception ex)
            {
                File.AppendAllText($"{LibProperties.LibExecutivePath}LibCrashReport.txt", ex.ToString(), Encoding.UTF8);
            }
        }
    }
}
