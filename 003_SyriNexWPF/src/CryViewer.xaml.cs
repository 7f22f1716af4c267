/*
 * Asks for a folder when constructed, collects every file beneath it recursively, and shows one at
 * a time as an image with its path. The Right and Left arrow keys step through the list, wrapping
 * at both ends. The file list and the current index are the only state: the key handlers adjust
 * the index, and LoadFile reads both. The first file appears once the control has loaded.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for CryViewer.xaml
    /// </summary>
    public partial class CryViewer : UserControl
    {
        /// <summary>
        /// Stays null when the prompt is cancelled or the folder does not exist, and every loader
        /// checks it first.
        /// </summary>
        private string[]? filePaths;
        private int index = 0;

        public static DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(BitmapImage), typeof(CryViewer), new PropertyMetadata(null));

        public BitmapImage Image
        {
            get { return (BitmapImage)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
        public static DependencyProperty PathProperty =
            DependencyProperty.Register("Path", typeof(string), typeof(CryViewer), new PropertyMetadata("No path selected"));

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public CryViewer()
        {
            this.Loaded += CryViewer_Loaded;
            InitializeComponent();

            (string namespaces, MessageboxButton result) = CryMessagebox.CreateTextBox("Enter folderpath...");
            // Returning here also skips the KeyDown subscription, so after a cancelled prompt the
            // arrow keys do nothing.
            if (result != MessageboxButton.Ok || !System.IO.Path.Exists(namespaces))
                return;
            filePaths = Directory.GetFiles(namespaces, "*.*", SearchOption.AllDirectories);
            // An empty folder only shows a message. The keys stay wired, and the loaders return
            // early on the empty array.
            if (filePaths == null || filePaths.Length == 0)
                CryMessagebox.Create("No files", "");

            // Key presses arrive only while the control has keyboard focus; the XAML marks it
            // Focusable for this reason.
            this.KeyDown += CryViewer_KeyDown;
        }

        private void CryViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the initial load run only the first time the control is loaded.
            this.Loaded -= CryViewer_Loaded;
            if (filePaths == null)
                return;
            LoadFile();
        }

        private void CryViewer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
                LoadNextFile();
            if (e.Key == Key.Left)
                LoadPreviousFile();
        }

        private void LoadNextFile()
        {
            if (filePaths == null)
                return;

            // With three files, index 2 becomes 3 and wraps to 0. With an empty array, it becomes
            // 1, wraps to 0, and the second check returns.
            index++;
            if (index >= filePaths.Length)
                index = 0;
            if (index >= filePaths.Length)
                return;
            LoadFile();
        }

        private void LoadPreviousFile()
        {
            if (filePaths == null)
                return;

            // With three files, index 0 becomes -1 and wraps to 2. With none, it wraps to -1 and
            // the second check returns.
            index--;
            if (index < 0)
                index = filePaths.Length - 1;
            if (index < 0)
                return;
            LoadFile();
        }

        private void LoadFile()
        {
            if (filePaths == null || filePaths.Length == 0)
                return;

            Path = filePaths[index];
            // A file that is no image, such as a text document, shows its path and no image.
            try { Image = new BitmapImage(new Uri(filePaths[index], UriKind.Absolute)); }
            catch (NotSupportedException) { Image = null; }
        }
    }
}
