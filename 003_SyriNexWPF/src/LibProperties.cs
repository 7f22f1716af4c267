/*
 * The WPF side of the library's properties: where crash reports are written (the folder of
 * SyriNex.Core's LibProperties) and the images that the controls show, loaded from the
 * assembly's resources the first time they are asked for.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SyriNex.WPF
{
    public static class LibProperties
    {
        private static ImageSource m_xError;

        /// <summary>
        /// The folder of the program that loaded the library, ending in a separator.
        /// </summary>
        public static string LibExecutivePath => SyriNex.Core.LibProperties.LibExecutivePath;

        /// <summary>
        /// The error sign that CryLog shows beside its description.
        /// </summary>
        public static ImageSource xError
        {
            get { return m_xError ??= _LoadImage("Error_32_32_32.png"); }
            set { m_xError = value; }
        }

        private static ImageSource _LoadImage(string sName)
        {
            BitmapImage xImage = new BitmapImage(new Uri($"pack://application:,,,/SyriNex.WPF;component/Images/{sName}", UriKind.Absolute));
            xImage.Freeze();
            return xImage;
        }
    }
}
