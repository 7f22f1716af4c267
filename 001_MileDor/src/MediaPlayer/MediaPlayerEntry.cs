/*
 * Shows one media file as a playlist row. The constructor stores the path and, on a background
 * task, works out artist and title text from the file name, sending each control update back
 * through the dispatcher. Double-clicking the row raises an event that carries the row itself, and
 * the owning list sets its background through Select and Deselect.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static MileDor.Bot.Utils.EventHandler;

namespace MileDor.MediaPlayer
{
    /// <summary>
    /// Interaction logic for MediaPlayerEntry.xaml
    /// </summary>
    public partial class MediaPlayerEntry : UserControl
    {
        /// <summary>
        /// Full path of the media file; MediaPlayerUI._SelectMedia builds the MediaElement Source
        /// URI from it.
        /// </summary>
        internal string m_sFilePath;

        internal event MediaEntryClicked MediaEntryDoubleClicked;

        internal MediaPlayerEntry(string sFilePath)
        {
            InitializeComponent();

            m_sFilePath = sFilePath;
            // Parsing runs on a thread-pool task, so GetFileInfos must use Dispatcher.Invoke for
            // every control it touches.
            Task.Run(() => GetFileInfos());
        }

        internal void Select()
        {
            // The selected row gets a darker grey than the 64,64,64 background that Deselect
            // restores.
            this.Background = new SolidColorBrush(Color.FromArgb(255, 37, 37, 37));
        }

        internal void Deselect()
        {
            this.Background = new SolidColorBrush(Color.FromArgb(255, 64, 64, 64));
        }

        private void GetFileInfos()
        {
            string sFileName = Path.GetFileNameWithoutExtension(m_sFilePath);
            if (sFileName.Contains(" - "))
            {
                // A split count of 2 keeps any later " - " in the title: "A - B - C" gives artist
                // "A" and title "B - C".
                string[] asSplits = sFileName.Split(new string[] { " - " }, 2, StringSplitOptions.None);
                this.Dispatcher.Invoke(() =>
                {
                    this.ArtistText.Text = "Artist: " + asSplits[0];
                    this.TitleText.Text = "Title: " + asSplits[1];
                });
            }
            else
                this.Dispatcher.Invoke(() =>
                {
                    // Without the separator, the whole file name becomes the title and the artist
                    // line is hidden.
                    this.ArtistText.Visibility = Visibility.Hidden;
                    this.TitleText.Text = sFileName;
                });
        }

        private void UserControl_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            MediaEntryDoubleClicked?.Invoke(this);
        }
    }
}
