/*
 * One row of the list. It builds its own grid columns and one TextBlock per column from the
 * widths, texts and colors it is given, and raises internal click events that carry the row's
 * current column texts. ListBox.AddEntry creates rows and subscribes to these events for clickable
 * entries. With highlighting on, each click paints a fixed dark background, and a 500 ms
 * DispatcherTimer then restores the background saved at construction. ChangeText takes one text
 * per column, with null meaning leave that column as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for ListBoxEntry.xaml
    /// </summary>
    public partial class ListBoxEntry : UserControl
    {
        /// <summary>
        /// Created only when highlighting is on and null otherwise, so the click handlers check
        /// _m_bShowHighlight before touching it.
        /// </summary>
        private DispatcherTimer _m_xHighlightTimer;
        /// <summary>
        /// MainGrid's background as set up by XAML, which the timer tick restores after a
        /// highlight.
        /// </summary>
        private Brush _m_xDefaultBGBrush;
        private bool _m_bShowHighlight = false;

        /// <summary>
        /// Raised with this entry and its column texts in column order.
        /// </summary>
        internal event Action<UserControl, string[]> MouseLeftClicked;
        internal event Action<UserControl, string[]> MouseRightClicked;

        /// <summary>
        /// asTexts and axColumnLengths need at least iColumnCount elements. axForegroundColors must
        /// not be null; ListBox passes an empty array when no colors are given.
        /// </summary>
        public ListBoxEntry(int iColumnCount, GridLength[] axColumnLengths, string[] asTexts, Brush[] axForegroundColors, bool bShowHightlights = false)
        {
            try
            {
                InitializeComponent();

                // Color rule: zero colors means the default foreground everywhere, fewer than the
                // column count is rejected, an equal count gives one color per column, and more
                // than the column count paints every column with the last color. Example: 3
                // columns with [Red, Blue, Green, Gray] are all Gray; with [Red, null, Green],
                // column 1 keeps the default.
                if ((axForegroundColors.Count() < iColumnCount) && axForegroundColors.Count() != 0)
                {
                    throw new Exception($"The amount of foreground colors({axForegroundColors.Count()}) doesnt match the column items({iColumnCount})! The amount can be higher so the last value will be picked for all but never smaller. Except 0, then the default skin will be used.");
                }
                for (int i = 0; i < iColumnCount; i++)
                {
                    ColumnDefinition column = new ColumnDefinition();
                    column.Width = axColumnLengths[i];

                    MainGrid.ColumnDefinitions.Add(column);

                    TextBlock text = Layout.GetTextblock();
                    text.Text = asTexts[i];
                    Grid.SetColumn(text, i);
                    if (i < (iColumnCount - 1))
                    {
                        text.Margin = new Thickness(3, 0, 5, 0);
                    }
                    if (axForegroundColors.Count() > iColumnCount)
                    {
                        text.Foreground = axForegroundColors.Last();
                    }
                    else if (axForegroundColors.Count() != 0 && axForegroundColors[i] != null)
                    {
                        text.Foreground = axForegroundColors[i];
                    }
                    this.MainGrid.Children.Add(text);
                }
                this._m_bShowHighlight = bShowHightlights;
                if (_m_bShowHighlight)
                {
                    // The brush is captured after InitializeComponent so that the tick restores
                    // the XAML background, not a highlight color.
                    this._m_xDefaultBGBrush = MainGrid.Background;
                    _m_xHighlightTimer = new DispatcherTimer();
                    _m_xHighlightTimer.Interval = TimeSpan.FromMilliseconds(500);
                    _m_xHighlightTimer.Tick += _m_xHighlightTimer_Tick;
                }
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                // A bare throw rethrows the original exception with its stack after logging.
                throw;
            }
        }

        /// <summary>
        /// Fill all text as you want to be diplayed after changed, if you dont want an text changed use null for this column!
        /// </summary>
        /// <param name="asText">The Text(s) that will be displayed after changes!</param>
        public void ChangeText(string[] asText)
        {
            try
            {
                // The array length must equal the column count exactly. An element set to null
                // marks a column to leave unchanged.
                if (asText.Length != MainGrid.ColumnDefinitions.Count)
                {
                    throw new ArgumentOutOfRangeException("The amount of text can not be lower or higher than the header count. Exclude text you dont want to change by setting its index to null.");
                }

                for (int i = 0; i < asText.Length; i++)
                {
                    if (asText[i] != null)
                    {
                        for (int j = 0; j < this.MainGrid.Children.Count; j++)
                        {
                            if (Grid.GetColumn(this.MainGrid.Children[i]) == i && this.MainGrid.Children[i] is TextBlock)
                            {
                                ((TextBlock)this.MainGrid.Children[i]).Text = asText[i];
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                throw;
            }
        }

        /// <summary>
        /// Texts are gathered only when someone has subscribed. A column with zero or several
        /// children throws, and the catch below only logs, so that click then raises nothing.
        /// </summary>
        private void MainGrid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (this.MouseLeftClicked != null)
                {
                    string[] asTexts = new string[] { };
                    for (int iColumn = 0; iColumn < MainGrid.ColumnDefinitions.Count(); iColumn++)
                    {
                        List<UIElement> childs = MainGrid.Children.Cast<UIElement>().Where(xElement => Grid.GetColumn(xElement) == iColumn).ToList();
                        if (childs.Count() == 1)
                        {
                            asTexts = asTexts.Append(((TextBlock)childs[0]).Text).ToArray();
                        }
                        else
                        {
                            throw new Exception("Something went wrong while getting the entrys!");
                        }
                    }
                    if (this._m_bShowHighlight)
                    {
                        // Stopping before Start restarts the countdown, so the highlight lasts 500
                        // ms from the latest click.
                        if (_m_xHighlightTimer.IsEnabled)
                        {
                            _m_xHighlightTimer.Stop();
                        }

                        MainGrid.Background = new SolidColorBrush(Color.FromArgb(255, 45, 45, 45));

                        _m_xHighlightTimer.Start();
                    }
                    this.MouseLeftClicked.Invoke(this, asTexts);
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", ex.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Mirrors the left-click handler for the right button, after first clearing the parent's
        /// context menu items when the parent's Tag matches.
        /// </summary>
        private void MainGrid_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                //If contextmenu on stackpanel, clear it!
                if (this.Parent is FrameworkElement && (string)((FrameworkElement)this.Parent).Tag == "Cry")
                {
                    ((FrameworkElement)this.Parent).ContextMenu.Items.Clear();
                }

                // The menu clearing above runs even when nobody has subscribed to
                // MouseRightClicked.
                if (this.MouseRightClicked != null)
                {
                    string[] asTexts = new string[] { };
                    for (int iColumn = 0; iColumn < MainGrid.ColumnDefinitions.Count(); iColumn++)
                    {
                        List<UIElement> childs = MainGrid.Children.Cast<UIElement>().Where(xElement => Grid.GetColumn(xElement) == iColumn).ToList();
                        if (childs.Count() == 1)
                        {
                            asTexts = asTexts.Append(((TextBlock)childs[0]).Text).ToArray();
                        }
                        else
                        {
                            throw new Exception("Something went wrong while getting the entrys!");
                        }
                    }
                    if (this._m_bShowHighlight)
                    {
                        if (_m_xHighlightTimer.IsEnabled)
                        {
                            _m_xHighlightTimer.Stop();
                        }

                        MainGrid.Background = new SolidColorBrush(Color.FromArgb(255, 45, 45, 45));

                        _m_xHighlightTimer.Start();
                    }
                    this.MouseRightClicked.Invoke(this, asTexts);
                }
            }
            catch (Exception ex)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", ex.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Stopping on the first tick makes the timer fire once per click instead of repeating.
        /// </summary>
        private void _m_xHighlightTimer_Tick(object sender, EventArgs e)
        {
            _m_xHighlightTimer.Stop();
            this.MainGrid.Background = this._m_xDefaultBGBrush;
        }
    }
}
