/*
 * Defines the Notification data record and the internal row control that displays one: title,
 * description, an image with a bundled fallback, and an optional button. The control keeps the
 * Notification it was built from and passes that same object to ButtonClicked handlers. Failures
 * during construction or in the button handler are appended to a crash report text file instead of
 * being thrown.
 */
using SyriNex.WPF.Menu;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace SyriNex.WPF
{
    namespace Menu
    {
        /// <summary>
        /// Plain data holder with public fields; a null sButtonText or xInfoImage makes
        /// NotificationEntry hide the button or use the fallback image.
        /// </summary>
        public class Notification
        {
            public int ID;
            public string sName;
            public string sDescription;
            public bool bIsKnown;
            public string sButtonText;
            public ImageSource xInfoImage;
            public Notification(int id, string sName, string sDescription, bool bIsKnown, string sButtonText = null, ImageSource xInfoImage = null)
            {
                this.ID = id;
                this.sName = sName;
                this.sDescription = sDescription;
                this.bIsKnown = bIsKnown;
                this.sButtonText = sButtonText;
                this.xInfoImage = xInfoImage;
            }
        }

        internal partial class NotificationEntry : UserControl
        {
            /// <summary>
            /// Reads and writes through to the stored Notification, which is a class, so the entry
            /// and whoever holds that object share one ID value.
            /// </summary>
            internal int ID { get => m_xNotification.ID; private set => m_xNotification.ID = value; }
            private Notification m_xNotification;
            public event NotificationButtonClicked ButtonClicked;
            internal NotificationEntry(Notification xNotification)
            {
                try
                {
                    InitializeComponent();

                    TitleText.Text = xNotification.sName;
                    DescriptionText.Text = xNotification.sDescription;

                    if (xNotification.xInfoImage == null)
                    {
                        // A null image falls back to a component resource inside the SyriNex.WPF
                        // assembly.
                        PreviewImage.Source = new BitmapImage(new Uri($"/SyriNex.WPF;component/Images/Error_32_32_32.png", UriKind.Relative));
                    }
                    else
                    {
                        PreviewImage.Source = xNotification.xInfoImage;
                    }
                    // Null or empty button text hides the button.
                    if (!string.IsNullOrEmpty(xNotification.sButtonText))
                    {
                        CustomButton.Child = xNotification.sButtonText;
                    }
                    else
                    {
                        CustomButton.Visibility = Visibility.Collapsed;
                    }

                    m_xNotification = xNotification;
                }
                catch (Exception e)
                {
                    // The exception text is appended as UTF-8 to a file under
                    // LibProperties.LibExecutivePath; the control is still created, keeping
                    // whatever was set before the failure.
                    File.AppendAllText($"{LibProperties.LibExecutivePath}SyriNexCrashReport.txt", e.ToString(), Encoding.UTF8);
                }
            }

            private void CustomButton_PreviewMouseUp(object sender, EventArgs e)
            {
                try
                {
                    // The null-conditional call skips raising the event when no handler is
                    // attached.
                    ButtonClicked?.Invoke(m_xNotification);
                }
                catch (Exception ee)
                {
                    File.AppendAllText($"{LibProperties.LibExecutivePath}SyriNexCrashReport.txt", ee.ToString(), Encoding.UTF8);
                }
            }
        }
    }
}
