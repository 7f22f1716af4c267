/*
 * Builds one line of an expanded changelog list: the text body, led either by the bullet point or,
 * for any type other than Default, by a rounded coloured label with the type's name. The
 * one-argument constructor passes Default to the typed one, so all the work happens there. For a
 * typed entry, GetChangelogEntryTypeLayout builds an empty label and the switch then sets its text
 * and background.
 */
using SyriNex.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for ChangelogSupEntry.xaml
    /// </summary>
    partial class ChangelogSupEntry : UserControl
    {
        /// <summary>
        /// Constructor of the sub-entries / modifications that appear when expanding the main ChangelogEntry.
        /// </summary>
        /// <param name="sInfoContent">Info body of the sub-entry</param>
        internal ChangelogSupEntry(string sInfoContent) : this(sInfoContent, ChangelogEntryType.Default) { }
        /// <summary>
        /// Constructor of the sub-entries / modifications that appear when expanding the main ChangelogEntry.
        /// </summary>
        /// <param name="sInfoContent">Info body of the sub-entry</param>
        /// <param name="eChangelogType">The type of modification that was done</param>
        internal ChangelogSupEntry(string sInfoContent, ChangelogEntryType eChangelogType)
        {
            try
            {
                // Must run before anything else, because InfoContent, MainGrid, BulletPoint and
                // FirstColumn exist only after the XAML is loaded.
                InitializeComponent();
                this.InfoContent.Text = sInfoContent;

                // Default keeps the bullet point as it is, so the grid layout stays untouched.
                if (eChangelogType != ChangelogEntryType.Default)
                {
                    // The bullet is taken out of the grid and its field set to null, so later code
                    // in this control must not use BulletPoint for a typed entry.
                    MainGrid.Children.Remove(BulletPoint);
                    BulletPoint = null;

                    var cBorder = GetChangelogEntryTypeLayout();
                    MainGrid.Children.Add(cBorder);

                    // The first column is widened to 100 so that it can hold the label in place of
                    // the bullet.
                    FirstColumn.Width = new GridLength(100);
                    Grid.SetColumn(cBorder, 0);
                    // The cast of Child to TextBlock holds because GetChangelogEntryTypeLayout
                    // always puts a TextBlock in the border.
                    switch (eChangelogType)
                    {
                        case ChangelogEntryType.Added:
                            ((TextBlock)cBorder.Child).Text = "Added";
                            cBorder.Background = new SolidColorBrush(Color.FromRgb(40, 167, 69));
                            break;
                        case ChangelogEntryType.Enhancement:
                            ((TextBlock)cBorder.Child).Text = "Enhancement";
                            cBorder.Background = new SolidColorBrush(Color.FromRgb(3, 102, 214));
                            break;
                        case ChangelogEntryType.Fix:
                            ((TextBlock)cBorder.Child).Text = "Fix";
                            cBorder.Background = new SolidColorBrush(Color.FromRgb(40, 167, 69));
                            break;
                        case ChangelogEntryType.Improvement:
                            ((TextBlock)cBorder.Child).Text = "Improvement";
                            cBorder.Background = new SolidColorBrush(Color.FromRgb(87, 48, 163));
                            break;
                        case ChangelogEntryType.Removed:
                            ((TextBlock)cBorder.Child).Text = "Removed";
                            cBorder.Background = Brushes.Firebrick;
                            break;
                        case ChangelogEntryType.Updated:
                            ((TextBlock)cBorder.Child).Text = "Updated";
                            cBorder.Background = new SolidColorBrush(Color.FromRgb(3, 102, 214));
                            break;
                        // This is reached by any enum value the switch does not list, and the
                        // label has already been added to the grid by this point.
                        default:
                            throw new Exception("Unknown changelog type.");
                    }
                }
            }
            catch (Exception e)
            {
                // This rethrows a plain Exception that carries only the original message, so
                // callers see neither the original exception type nor its stack trace.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Builds the background enum layout, if needed
        /// </summary>
        /// <returns></returns>
        private Border GetChangelogEntryTypeLayout()
        {
            TextBlock cTextPlaceholder = WPF.Layout.GetTextblock();
            // The chained assignment sets both this control's own FontSize and the label text to
            // 12.
            cTextPlaceholder.FontSize = base.FontSize = 12;
            cTextPlaceholder.HorizontalAlignment = HorizontalAlignment.Center;

            Border cBorder = new Border();
            cBorder.Child = cTextPlaceholder;
            // A fixed height of 20 with top alignment keeps the label at the height of the first
            // text line, even when the body wraps.
            cBorder.Height = 20;
            cBorder.VerticalAlignment = VerticalAlignment.Top;
            cBorder.Padding = new Thickness(2, 1, 2, 1);
            cBorder.Margin = new Thickness(2, 0, 2, 0);
            cBorder.BorderThickness = new Thickness(0);
            cBorder.CornerRadius = new CornerRadius(4, 4, 4, 4);

            return cBorder;
        }
    }
}
