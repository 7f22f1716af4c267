/*
 * Shows one link-permitted user: picture, name and, for a temporary permission, the seconds left,
 * counted down once a second. DelEvent hands on the user's name when the time has run out or the
 * remove button is clicked; the owner then removes the user and this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SyriNex.WPF.UserInfo
{
    public partial class UserInfoUI : UserControl
    {
        private readonly UserInfo m_xUserInfo;
        private readonly DispatcherTimer m_xTimer;

        public event Action<string> DelEvent = d => { };

        /// <summary>
        /// The user's name (a user name need not be a valid element name, so it is kept here and
        /// not in FrameworkElement.Name).
        /// </summary>
        public new string Name => m_xUserInfo.sName;

        public UserInfoUI(UserInfo xUserInfo)
        {
            InitializeComponent();
            m_xUserInfo = xUserInfo;

            NameText.Text = xUserInfo.sName;
            if (xUserInfo.xImage != null)
                UserImage.Source = new BitmapImage(xUserInfo.xImage);
            else
                UserImage.Visibility = Visibility.Collapsed;

            if (xUserInfo is PermanentUserInfo)
            {
                TimeText.Text = "permanent";
                return;
            }

            _ShowTime();
            m_xTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            m_xTimer.Tick += Timer_Tick;
            m_xTimer.Start();
        }

        private void _ShowTime()
        {
            TimeText.Text = TimeSpan.FromSeconds(Math.Max(0, m_xUserInfo.iTime)).ToString(@"hh\:mm\:ss");
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            m_xUserInfo.iTime--;
            _ShowTime();
            if (m_xUserInfo.iTime <= 0)
                _Delete();
        }

        private void DeleteButton_ButtonClicked(object sender, EventArgs e)
        {
            _Delete();
        }

        private void _Delete()
        {
            m_xTimer?.Stop();
            DelEvent(m_xUserInfo.sName);
        }
    }
}
