/*
 * Provides a side menu that switches between a wide expanded layout and a 55-pixel strip. Items
 * are SlideMenuItem controls stacked in BodyStackPanel. Each item's click is forwarded as
 * ItemClicked with the item as sender. Toggling through the menu button flips IsExpanded and
 * pushes the new state into every item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SyriNex.WPF.Menu
{
    /// <summary>
    /// Interaktionslogik für SlideMenu.xaml
    /// </summary>
    public partial class SlideMenu : UserControl
    {
        public static DependencyProperty ButtonBackgroundProperty = DependencyProperty.Register("ButtonBackground", typeof(Brush), typeof(SlideMenu), new PropertyMetadata(Brushes.Transparent));

        private bool _IsExpanded;
        /// <summary>
        /// The setter changes width and icon only; existing items are updated by
        /// MenuButton_ButtonClicked, not here.
        /// </summary>
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                _IsExpanded = value;
                ChangeExpansion(_IsExpanded);
            }
        }

        public Brush ButtonBackground
        {
            get
            {
                return (Brush)GetValue(ButtonBackgroundProperty);
            }
            set
            {
                SetValue(ButtonBackgroundProperty, value);
            }
        }

        public event MouseButtonEventHandler ItemClicked = (d, e) => { };

        public SlideMenu()
        {
            InitializeComponent();
            // Binds the XAML to this control's own properties, such as ButtonBackground.
            this.DataContext = this;
        }

        public SlideMenuItem AddEntry(object Header, ImageSource Icon, object Tag = null, double BigImageSize = 48, double SmallImageSize = 36)
        {
            // Dispatcher.Invoke creates the item on the UI thread and waits for it, so the new
            // item can be returned to callers on any thread.
            return Dispatcher.Invoke(() =>
            {
                SlideMenuItem xNewItem = new SlideMenuItem()
                {
                    Header = Header,
                    Icon = Icon,
                    Tag = Tag,
                    BigImageSize = BigImageSize,
                    SmallImageSize = SmallImageSize
                };
                // Sizes were already set by the initializer, so the item starts in the menu's
                // current layout.
                xNewItem.SetVisibility(IsExpanded);
                xNewItem.Clicked += Item_Clicked;
                BodyStackPanel.Children.Add(xNewItem);
                return xNewItem;
            });
        }

        public SlideMenuItem GetItemByTag(object Tag)
        {
            return Dispatcher.Invoke(() =>
            {
                foreach (Control xControl in BodyStackPanel.Children)
                {
                    SlideMenuItem xConcreteControl = xControl as SlideMenuItem;
                    // object.Equals allows a null Tag and value equality; the first match wins and
                    // null means no match.
                    if (xConcreteControl != null && object.Equals(xConcreteControl.Tag, Tag))
                        return xConcreteControl;
                }
                return null;
            });
        }

        private void ChangeExpansion(bool bExpand)
        {
            if (bExpand)
            {
                // Expanded: at least 210 wide with no upper limit. Collapsed: both bounds set to
                // 55 to pin the width.
                MaxWidth = Double.PositiveInfinity;
                MinWidth = 210;
                ((Image)MenuButton.Child).Source = new BitmapImage(new Uri("/SyriNex.WPF;component/Images/Menu_Icon_32_32_32.png", UriKind.Relative));
            }
            else
            {
                MinWidth = 55;
                MaxWidth = 55;
                ((Image)MenuButton.Child).Source = new BitmapImage(new Uri("/SyriNex.WPF;component/Images/DoubleArrowLeft_32_32_32.png", UriKind.Relative));
            }
        }

        private void Item_Clicked(object sender, EventArgs e)
        {
            // Forwards the clicked item as sender, with null event arguments.
            ItemClicked(sender, null);
        }

        private void MenuButton_ButtonClicked(object sender, EventArgs e)
        {
            IsExpanded = !IsExpanded;
            foreach (Control xControl in BodyStackPanel.Children)
            {
                SlideMenuItem xItem = xControl as SlideMenuItem;
                if (xItem != null)
                    xItem.SetVisibility(IsExpanded);
            }
        }
    }
}
