/*
 * A short notice laid over its parent: ShowNotification fades a title (and an optional text) in,
 * keeps it for a few seconds and fades it out again. A new notice replaces the one still shown.
 * It never takes the mouse, so the controls below stay usable.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SyriNex.WPF
{
    public partial class PopupNotification : UserControl
    {
        /// <summary>
        /// How long a notice stays fully visible, between fading in and fading out.
        /// </summary>
        private static readonly TimeSpan m_xShowTime = TimeSpan.FromSeconds(2.5);

        private int m_iShownCount;

        public PopupNotification()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the notice; may be called from any thread.
        /// </summary>
        public void ShowNotification(string title, string text = null)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowNotification(title, text)));
                return;
            }

            TitleText.Text = title;
            DescriptionText.Text = text ?? "";
            DescriptionText.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;

            TimeSpan xFade = TimeSpan.FromMilliseconds(250);
            DoubleAnimationUsingKeyFrames xAnimation = new DoubleAnimationUsingKeyFrames();
            xAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(xFade)));
            xAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(xFade + m_xShowTime)));
            xAnimation.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(xFade + m_xShowTime + xFade)));
            int iShown = ++m_iShownCount;
            xAnimation.Completed += (s, e) =>
            {
                // Only the latest notice hides the border, not one that a newer notice replaced.
                if (iShown == m_iShownCount)
                    NotificationBorder.Visibility = Visibility.Collapsed;
            };

            NotificationBorder.Visibility = Visibility.Visible;
            NotificationBorder.BeginAnimation(OpacityProperty, xAnimation);
        }
    }
}
