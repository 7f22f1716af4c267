/*
 * Renders one menu entry: an icon plus a Header shown only when the item is expanded.
 * SetVisibility switches between the two layouts and records the state in IsExpanded. The button's
 * click is re-raised as Clicked with the item as sender.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace SyriNex.WPF.Menu
{
    /// <summary>
    /// Interaktionslogik für SlideMenuItem.xaml
    /// </summary>
    [ContentProperty("Header")]
    public partial class SlideMenuItem : UserControl
    {
        public static DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(SlideMenuItem), new PropertyMetadata(null));

        public static DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(SlideMenuItem), new PropertyMetadata(null));

        public static DependencyProperty ImageMarginProperty = DependencyProperty.Register("ImageMargin", typeof(Thickness), typeof(SlideMenuItem), new PropertyMetadata(new Thickness(3, 3, 3, 3)));

        [Description("Header")]
        [Category("Options")]
        public object Header
        {
            get
            {
                return GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        [Description("Icon")]
        [Category("Options")]
        public ImageSource Icon
        {
            get
            {
                return (ImageSource)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        [Description("ImageMargin")]
        [Category("Options")]
        public Thickness ImageMargin
        {
            get
            {
                return (Thickness)GetValue(ImageMarginProperty);
            }
            set
            {
                SetValue(ImageMarginProperty, value);
            }
        }

        /// <summary>
        /// Plain properties, not dependency properties: changing them has no effect until
        /// SetVisibility runs again.
        /// </summary>
        [Description("BigImageSize")]
        [Category("Options")]
        public double BigImageSize { get; set; } = 48;

        [Description("ImageSize")]
        [Category("Options")]
        public double SmallImageSize { get; set; } = 36;

        public bool IsExpanded { get; private set; }

        public event EventHandler Clicked = (d, e) => { };

        public SlideMenuItem()
        {
            InitializeComponent();
            // IsExpanded starts false, so a new item is collapsed with the default 48-pixel icon.
            SetVisibility(IsExpanded);
        }

        public void SetVisibility(bool HeaderVisible)
        {
            // Expanded items show the header and shrink the icon. With the defaults the icon goes
            // from 48 to 36, and the item's Height follows the icon size.
            if (HeaderVisible)
            {
                BodyContentPresenter.Visibility = Visibility.Visible;
                IconBorder.Height = SmallImageSize;
                IconBorder.Width = SmallImageSize;
                Height = SmallImageSize;
                IsExpanded = true;
            }
            else
            {
                BodyContentPresenter.Visibility = Visibility.Collapsed;
                IconBorder.Height = BigImageSize;
                IconBorder.Width = BigImageSize;
                Height = BigImageSize;
                IsExpanded = false;
            }
        }

        private void BodyButton_ButtonClicked(object sender, EventArgs e)
        {
            Clicked(this, e);
        }
    }
}
