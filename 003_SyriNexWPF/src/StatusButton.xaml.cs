/*
 * A button that runs a job in the background and shows how it went. A click raises
 * StatusButtonClicked; the owner then calls RunTask, which runs BackgroundFunc on the thread pool
 * and colours the state dot by its result: 1 ok (green), 0 failed (orange), -1 error (red), yellow
 * while it runs, grey before the first run. InfoText is the caption, which the job may change
 * while it runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using SyriNex.Core.LibTools;

namespace SyriNex.WPF
{
    public partial class StatusButton : UserControl
    {
        public event EventHandler StatusButtonClicked = delegate { };

        /// <summary>
        /// The job that RunTask runs: 1 ok, 0 failed, -1 error. It runs off the UI thread.
        /// </summary>
        public Func<int> BackgroundFunc { get; set; }

        /// <summary>
        /// True from RunTask until the job has returned.
        /// </summary>
        public bool IsRunning { get; private set; }

        public static readonly DependencyProperty InfoTextProperty =
            DependencyProperty.Register(nameof(InfoText), typeof(string), typeof(StatusButton), new PropertyMetadata("Start"));

        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }

        // The button's content is built here: names inside another control's content are not
        // allowed in XAML.
        private readonly Ellipse m_xStateEllipse = new Ellipse { Width = 10, Height = 10, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center, Fill = Brushes.Gray };

        public StatusButton()
        {
            InitializeComponent();

            TextBlock xInfoTextBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Foreground = Brushes.White };
            xInfoTextBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(InfoText)) { Source = this });
            StackPanel xPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            xPanel.Children.Add(m_xStateEllipse);
            xPanel.Children.Add(xInfoTextBlock);
            MainButton.Child = xPanel;
        }

        /// <summary>
        /// Runs BackgroundFunc in the background and shows its result; does nothing while a run is
        /// still going or when no job is set. An exception from the job counts as an error and is
        /// handed to the ExceptionManager.
        /// </summary>
        public void RunTask()
        {
            if (IsRunning || BackgroundFunc is null)
                return;

            IsRunning = true;
            Func<int> xFunc = BackgroundFunc;
            m_xStateEllipse.Fill = Brushes.Gold;
            MainButton.IsEnabled = false;

            Task.Run(() =>
            {
                int iResult;
                try
                {
                    iResult = xFunc();
                }
                catch (Exception ex)
                {
                    ExceptionManager.AddException(ex);
                    iResult = -1;
                }
                Dispatcher.BeginInvoke(new Action(() => _ShowResult(iResult)));
            });
        }

        private void _ShowResult(int iResult)
        {
            m_xStateEllipse.Fill = iResult switch
            {
                1 => Brushes.LimeGreen,
                0 => Brushes.Orange,
                _ => Brushes.Red
            };
            MainButton.IsEnabled = true;
            IsRunning = false;
        }

        private void MainButton_ButtonClicked(object sender, EventArgs e)
        {
            StatusButtonClicked(this, e);
        }
    }
}
