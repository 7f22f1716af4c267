/*
 * Builds one clickable menu row that shows text plus either an image or a custom background, and
 * raises MenuItemClicked with the row's text and hidden info when the left mouse button is
 * released over it. The three constructors differ only in the second argument: an ImageSource, a
 * Brush, or an ImageBrush whose ImageSource is used. Hover handlers swap in a fixed brush on enter
 * and restore m_xBGDefaultBrush on leave, which is why the default background is kept in a field.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyriNex.WPF
{
    namespace Menu
    {
        public partial class MenuEntry : UserControl
        {
            /// <summary>
            /// Not displayed; it is passed with the visible text to MenuItemClicked subscribers and
            /// defaults to an empty string.
            /// </summary>
            public string HiddenInfo { get; set; }
            /// <summary>
            /// Raised with the shown text and HiddenInfo; the empty starting handler lets it fire
            /// when nobody has subscribed.
            /// </summary>
            [Browsable(true)]
            public event Action<string, string> MenuItemClicked = (d, e) => { };
            /// <summary>
            /// Background restored on mouse leave; it stays transparent unless the Brush
            /// constructor gets a non-null brush.
            /// </summary>
            private Brush m_xBGDefaultBrush = Brushes.Transparent;

            internal MenuEntry(string sInfoText, ImageSource xInfoImage = null, bool bShowSeperator = true, string sHiddenInfo = "")
            {
                try
                {
                    InitializeComponent();
                    // The Preview event tunnels, so a release on any inner element of the row
                    // still counts as a click.
                    PreviewMouseLeftButtonUp += MenuEntry_PreviewMouseLeftButtonUp;

                    if (!string.IsNullOrEmpty(sInfoText))
                    {
                        InfoText.Text = sInfoText;
                    }
                    else
                    {
                        // Empty or null text hides the label instead of leaving a blank line.
                        InfoText.Visibility = Visibility.Collapsed;
                    }

                    if (xInfoImage == null)
                    {
                        InfoImage.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        InfoImage.Source = xInfoImage;
                    }

                    if (!bShowSeperator)
                        BottomSeperator.Visibility = Visibility.Collapsed;

                    HiddenInfo = sHiddenInfo;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// This variant sets a background instead of an image and leaves InfoImage as the
            /// markup defines it.
            /// </summary>
            internal MenuEntry(string sInfoText, Brush xBGDefaultColor = null, bool bShowSeperator = true, string sHiddenInfo = "")
            {
                try
                {
                    InitializeComponent();
                    PreviewMouseLeftButtonUp += MenuEntry_PreviewMouseLeftButtonUp;

                    if (!string.IsNullOrEmpty(sInfoText))
                    {
                        InfoText.Text = sInfoText;
                    }
                    else
                    {
                        InfoText.Visibility = Visibility.Collapsed;
                    }

                    if (xBGDefaultColor != null)
                    {
                        m_xBGDefaultBrush = xBGDefaultColor;
                        MenuEntryBG.Background = m_xBGDefaultBrush;
                    }

                    if (!bShowSeperator)
                        BottomSeperator.Visibility = Visibility.Collapsed;

                    HiddenInfo = sHiddenInfo;
                }
                catch
                {
                    throw;
                }
            }
            internal MenuEntry(string sInfoText, ImageBrush xInfoImage = null, bool bShowSeperator = true, string sHiddenInfo = "")
            {
                try
                {
                    InitializeComponent();
                    PreviewMouseLeftButtonUp += MenuEntry_PreviewMouseLeftButtonUp;

                    if (!string.IsNullOrEmpty(sInfoText))
                    {
                        InfoText.Text = sInfoText;
                    }
                    else
                    {
                        InfoText.Visibility = Visibility.Collapsed;
                    }

                    if (xInfoImage == null)
                    {
                        InfoImage.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Only the brush's ImageSource is used; the brush's other settings are not
                        // carried over.
                        InfoImage.Source = xInfoImage.ImageSource;
                    }

                    if (!bShowSeperator)
                        BottomSeperator.Visibility = Visibility.Collapsed;

                    HiddenInfo = sHiddenInfo;
                }
                catch
                {
                    throw;
                }
            }

            private void MenuEntry_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                try
                {
                    // sender is this entry, because each constructor attaches the handler to the
                    // entry's own event.
                    MenuItemClicked(((MenuEntry)sender).InfoText.Text, ((MenuEntry)sender).HiddenInfo);
                }
                catch (Exception ee)
                {
                    // Errors thrown by subscribers are shown in a message box rather than left to
                    // escape the mouse handler.
                    CryMessagebox.Create(ee.Message);
                }
            }

            /// <summary>
            /// The hover brush is parsed from a fixed hex string on every enter.
            /// </summary>
            private void Grid_MouseEnter(object sender, MouseEventArgs e)
            {
                MenuEntryBG.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF555555");
            }

            private void Grid_MouseLeave(object sender, MouseEventArgs e)
            {
                MenuEntryBG.Background = m_xBGDefaultBrush;
            }
        }
    }
}
