/*
 * Keeps a playlist of MediaPlayerEntry rows and one hidden MediaElement that plays the row at
 * m_iPlayerIndex. Rows come from single paths or from a recursive folder scan on a background
 * task. A double-click on a row starts playback at that row. _SelectMedia is the one place that
 * moves the highlight and loads a new Source. Back, forward and media-ended first wrap the index
 * around the list, call it, and then call Play. m_bMediaIsPlaying records whether Play or
 * Pause/Stop was called last, and it decides what the play/pause button does and which image it
 * shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SyriNex.WPF;
using Image = System.Windows.Controls.Image;

namespace MileDor.MediaPlayer
{
    /// <summary>
    /// Interaction logic for MediaPlayerUI.xaml
    /// </summary>
    public partial class MediaPlayerUI : UserControl
    {
        /// <summary>
        /// Manual LoadedBehavior is needed so that the explicit Play, Pause and Stop calls control
        /// playback. The constructor adds the element to MainGrid, but it stays hidden.
        /// </summary>
        private MediaElement m_xMediaElement = new MediaElement() { LoadedBehavior = MediaState.Manual, Visibility = Visibility.Hidden };
        /// <summary>
        /// Started on every volume change. Its tick puts the label back to "Vol." and stops the
        /// timer.
        /// </summary>
        private DispatcherTimer m_xVolumeTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(5) };
        /// <summary>
        /// True only between a Play call and the next Pause or Stop. It is not reset when a Source
        /// is swapped.
        /// </summary>
        private bool m_bMediaIsPlaying = false;
        private BitmapImage m_xBitPlayImage, m_xBitPauseImage;
        /// <summary>
        /// The row currently highlighted. It is kept so _SelectMedia can deselect it before
        /// highlighting the next one.
        /// </summary>
        private MediaPlayerEntry m_xActiveMediaElement;
        /// <summary>
        /// Position of the current row in EntryPanel.Children. Back and forward wrap it to the
        /// range 0..Count-1.
        /// </summary>
        private int m_iPlayerIndex;

        public MediaPlayerUI()
        {
            InitializeComponent();
            LoadImages();
            m_xVolumeTimer.Tick += M_xVolumeTimer_Tick;
            m_xMediaElement.MediaOpened += M_xMediaElement_MediaOpened;
            m_xMediaElement.MediaEnded += M_xMediaElement_MediaEnded;
            this.MainGrid.Children.Add(m_xMediaElement);
        }

        /// <summary>
        /// Adds a row on the calling thread. It uses the same double-click wiring as the folder
        /// scan, so both kinds of row behave alike.
        /// </summary>
        internal void AddEntry(string sFilePath)
        {
            var xEntry = new MediaPlayerEntry(sFilePath);
            xEntry.MediaEntryDoubleClicked += XEntry_MediaEntryDoubleClicked;
            this.EntryPanel.Children.Add(xEntry);
        }

        internal void AddEntryRange(string sFolderPath)
        {
            // The disk scan runs on a thread-pool task, and then one dispatcher call adds all the
            // rows. If the scan throws, the error is shown in a message box that is posted to the
            // UI thread without waiting.
            Task.Run(() =>
            {
                try
                {
                    List<string> lsFiles = new List<string>();
                    // List order follows the extension passes in GetFiles: every mp3 under the
                    // folder comes first, then m3u, wma and mp4. The playlist is therefore grouped
                    // by extension, not by folder.
                    GetFiles(ref lsFiles, sFolderPath);
                    this.Dispatcher.Invoke(() =>
                    {
                        foreach (string sFilePath in lsFiles)
                        {
                            var xEntry = new MediaPlayerEntry(sFilePath);
                            xEntry.MediaEntryDoubleClicked += XEntry_MediaEntryDoubleClicked;
                            this.EntryPanel.Children.Add(xEntry);
                        }
                    });
                }
                catch (Exception ex)
                {
                    this.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show("Could not add Media entry." + Environment.NewLine + ex.Message)));
                }
            });
        }

        /// <summary>
        /// Acts only while playing, so calling it on a paused track leaves the paused position as
        /// it is.
        /// </summary>
        internal void Stop()
        {
            if (m_bMediaIsPlaying)
            {
                m_xMediaElement.Stop();
                m_bMediaIsPlaying = false;
            }
        }

        private void LoadImages()
        {
            // Each resource bitmap is encoded to PNG in memory and decoded into a BitmapImage. The
            // OnLoad cache option reads the whole stream during EndInit. The same four-step block
            // repeats for the back, play, pause and forward icons.
            MemoryStream memory = new MemoryStream();
            Properties.Resources.backward_circular_multimedia_button.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            memory.Position = 0;
            BitmapImage bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = memory;
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.EndInit();
            BitmapImage xBitBackImage = bitmapimage.Clone();

            memory = new MemoryStream();
            Properties.Resources.play_button_inside_a_circle.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            memory.Position = 0;
            bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = memory;
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.EndInit();
            m_xBitPlayImage = bitmapimage.Clone();

            memory = new MemoryStream();
            Properties.Resources.rounded_pause_button.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            memory.Position = 0;
            bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = memory;
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.EndInit();
            m_xBitPauseImage = bitmapimage.Clone();

            memory = new MemoryStream();
            Properties.Resources.next_button.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
            memory.Position = 0;
            bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = memory;
            bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapimage.EndInit();
            BitmapImage xBitForwardImage = bitmapimage.Clone();

            this.Dispatcher.Invoke(() =>
            {
                this.BackButton.Source = xBitBackImage;
                this.PlayPauseButton.Source = m_xBitPlayImage;
                this.ForwardButton.Source = xBitForwardImage;
            });
        }

        private void GetFiles(ref List<string> lsFiles, string sFolderPath)
        {
            try
            {
                // Four separate recursive passes, one per extension. A file is added once per
                // pattern that matches it.
                lsFiles.AddRange(Directory.GetFiles(sFolderPath, "*.mp3", SearchOption.AllDirectories));
                lsFiles.AddRange(Directory.GetFiles(sFolderPath, "*.m3u", SearchOption.AllDirectories));
                lsFiles.AddRange(Directory.GetFiles(sFolderPath, "*.wma", SearchOption.AllDirectories));
                lsFiles.AddRange(Directory.GetFiles(sFolderPath, "*.mp4", SearchOption.AllDirectories));
            }
            catch (Exception ex)
            {
                // AddEntryRange catches this wrapped exception and shows its message, which
                // contains the full text of the inner exception.
                throw new Exception(ex.ToString());
            }
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            m_xVolumeTimer.Start();
            this.VolumeText.Text = VolumeSlider.Value.ToString();
            // Slider values are scaled by 0.01 into MediaElement.Volume, so a value of 40 becomes
            // 0.4.
            m_xMediaElement.Volume = VolumeSlider.Value * 0.01;
        }

        private void M_xVolumeTimer_Tick(object sender, EventArgs e)
        {
            m_xVolumeTimer.Stop();
            VolumeText.Text = "Vol.";
        }

        private void XEntry_MediaEntryDoubleClicked(MediaPlayerEntry xEntry)
        {
            // The playing position follows the clicked row's place in the panel, so later back and
            // forward steps move from there.
            m_iPlayerIndex = this.EntryPanel.Children.IndexOf(xEntry);
            _SelectMedia();
            m_bMediaIsPlaying = true;
            m_xMediaElement.Play();
            PlayPauseButton.Source = m_xBitPauseImage;
        }

        private void PlayPauseButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // With no rows there is nothing to select or play, so the button does nothing.
            if (this.EntryPanel.Children.Count == 0)
                return;
            if (m_bMediaIsPlaying == false) //if media is not playing
            {
                // On the first press with nothing loaded, the row at the current index is selected
                // (index 0 until a row is chosen). Later presses resume the Source that is already
                // loaded.
                if (m_xMediaElement.Source == null)
                    _SelectMedia();
                m_bMediaIsPlaying = true;
                m_xMediaElement.Play();
                this.PlayPauseButton.Source = m_xBitPauseImage;
            }
            else
            {
                m_xMediaElement.Pause();
                m_bMediaIsPlaying = false;
                this.PlayPauseButton.Source = m_xBitPlayImage;
            }
        }

        /// <summary>
        /// Always starts playback. With 5 rows, pressing back at index 0 wraps to index 4.
        /// </summary>
        private void BackButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _GetPreviousMediaAndSelect();
            m_bMediaIsPlaying = true;
            m_xMediaElement.Play();
            this.PlayPauseButton.Source = m_xBitPauseImage;
        }

        private void ForwardButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Always starts playback. At the last index, forward wraps to index 0.
            _GetNextMediaAndSelect();
            m_bMediaIsPlaying = true;
            m_xMediaElement.Play();
            this.PlayPauseButton.Source = m_xBitPauseImage;
        }

        /// <summary>
        /// Auto-advance makes the playlist loop: when the last row ends, playback goes on with row
        /// 0. The button image is left alone because it already shows pause.
        /// </summary>
        private void M_xMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            _GetNextMediaAndSelect();
            m_bMediaIsPlaying = true;
            m_xMediaElement.Play();
        }

        private void M_xMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hides the whole player control without calling Stop.
            this.Visibility = Visibility.Hidden;
        }

        private void _GetPreviousMediaAndSelect()
        {
            m_iPlayerIndex--;
            if (m_iPlayerIndex < 0)
                m_iPlayerIndex = this.EntryPanel.Children.Count - 1;
            // With an empty panel the index becomes -1 here. _SelectMedia then returns before it
            // uses the index.
            _SelectMedia();
        }

        private void _GetNextMediaAndSelect()
        {
            m_iPlayerIndex++;
            if (m_iPlayerIndex >= this.EntryPanel.Children.Count)
                m_iPlayerIndex = 0;
            _SelectMedia();
        }

        /// <summary>
        /// The previous highlight is cleared before the empty check. The cast assumes every child
        /// of EntryPanel is a MediaPlayerEntry, which is true for rows added through AddEntry and
        /// AddEntryRange.
        /// </summary>
        private void _SelectMedia()
        {
            if (m_xActiveMediaElement != null)
                m_xActiveMediaElement.Deselect();
            if (this.EntryPanel.Children.Count == 0)
                return;
            m_xActiveMediaElement = (MediaPlayerEntry)this.EntryPanel.Children[m_iPlayerIndex];
            m_xActiveMediaElement.Select();
            m_xMediaElement.Source = new Uri(m_xActiveMediaElement.m_sFilePath);
        }
    }
}
