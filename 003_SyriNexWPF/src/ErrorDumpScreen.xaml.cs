using System.Windows.Controls;
using SyriNex.Core.LibTools;
using System.Windows;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaktionslogik für ErrorDumpScreen.xaml
    /// </summary>
    public partial class ErrorDumpScreen : UserControl
    {
        /// <summary>
        /// Creates a new <see cref="ErrorDumpScreen"/>.
        /// </summary>
        public ErrorDumpScreen()
        {
            InitializeComponent();
            ExceptionManager.ExceptionCaught += xExceptionManager_ExceptionCaught;

            foreach (ExceptionManager.ExceptionInfo xInfo in ExceptionManager.Exceptions)
            {
                AddEntry(xInfo);
            }
        }

        /// <summary>
        /// Adds an <see cref="ErrorEntry"/> to the list.
        /// </summary>
        /// <param name="xInfo"></param>
        private void AddEntry(ExceptionManager.ExceptionInfo xInfo)
        {
            // Wait until the UI thread is available.
            Dispatcher.Invoke(() =>
            {
                ErrorEntry xEntry = new ErrorEntry();
                xEntry.NameBox.Text = xInfo.MethodBase.Name;
                // Set the exceptions text.
                xEntry.DescriptionBox.Text = xInfo.CaughtException.ToString();
                // Add the entry.
                BodyStackPanel.Children.Add(xEntry);
            });
        }

        /// <summary>
        /// Called when a new exception is caught.
        /// </summary>
        /// <param name="xInfo">The exception information of the caught exception.</param>
        private void xExceptionManager_ExceptionCaught(ExceptionManager.ExceptionInfo xInfo)
        {
            AddEntry(xInfo);
        }
    }
}
