/*
 * Hosts a master-detail menu: a stack of MasterEntry controls in EntryStackPanel, plus a MainFrame
 * that shows the Slave of whichever entry is selected. AddEntry creates and wires each entry. Both
 * an entry's Selected event and TryShowEntry go through Master_Selected, which moves the highlight
 * brush and swaps the frame content. m_xPreviousSelected is the shared state: it is the one entry
 * painted with the highlight brush, and both brush setters and RemoveEntry consult it to keep that
 * true. A search box filters entries by their child's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace SyriNex.WPF
{
    namespace Menu
    {
        [ContentProperty("OptionalElements")]
        public partial class MasterSlaveMenu : UserControl
        {
            /// <summary>
            /// Starts with an empty handler, so Master_RequestSlaveControl can raise it with no
            /// subscriber attached; requests from every entry made by AddEntry are forwarded here.
            /// </summary>
            public event Action<RequestSlaveControlEventArgs> RequestSlaveControl = d => { };
            /// <summary>
            /// With the ContentProperty attribute on the class, content written between this
            /// control's XAML tags is stored in this property.
            /// </summary>
            public static DependencyProperty OptionalElementsProperty = DependencyProperty.Register("OptionalElements", typeof(object), typeof(MasterSlaveMenu), new PropertyMetadata(null));
            [DescriptionAttribute("OptionalElements"), CategoryAttribute("Options")]
            public object OptionalElements
            {
                get => GetValue(OptionalElementsProperty);
                set => SetValue(OptionalElementsProperty, value);
            }
            /// <summary>
            /// The default is a bottom-only gap of 5 between entries.
            /// </summary>
            public static DependencyProperty EntryMarginProperty = DependencyProperty.Register("EntryMargin", typeof(object), typeof(MasterSlaveMenu), new PropertyMetadata(new Thickness(0, 0, 0, 5)));
            [DescriptionAttribute("EntryMargin"), CategoryAttribute("Options")]
            public Thickness EntryMargin
            {
                get => (Thickness)GetValue(EntryMarginProperty);
                set => SetValue(EntryMarginProperty, value);
            }
            /// <summary>
            /// Brush for the selected entry; its setter repaints only that entry, because every
            /// other entry uses m_xMasterBG.
            /// </summary>
            Brush m_xMasterHighlightBG = new SolidColorBrush(Color.FromArgb(255, 35, 35, 35));
            [Browsable(true), DescriptionAttribute("MasterHighlightBackground"), CategoryAttribute("Options")]
            public Brush MasterHighlightBackgroundColor
            {
                get => m_xMasterHighlightBG;
                set
                {
                    m_xMasterHighlightBG = value;
                    if (m_xPreviousSelected != null)
                        m_xPreviousSelected.MainBorder.Background = value;
                }
            }

            Brush m_xMasterBG = new SolidColorBrush(Color.FromArgb(255, 55, 55, 55));
            [Browsable(true), DescriptionAttribute("MasterBackground"), CategoryAttribute("Options")]
            public Brush MasterBackgroundColor
            {
                get => m_xMasterBG;
                set
                {
                    m_xMasterBG = value;
                    // Repaints every entry except the selected one, which keeps its highlight
                    // brush.
                    foreach (Control xControl in EntryStackPanel.Children)
                    {
                        if (xControl is MasterEntry && xControl != m_xPreviousSelected)
                        {
                            ((MasterEntry)xControl).MainBorder.Background = m_xMasterBG;
                        }
                    }
                }
            }

            /// <summary>
            /// The entry currently shown and highlighted, or null when there is none;
            /// Master_Selected sets it and RemoveEntry clears it when that entry is removed.
            /// </summary>
            MasterEntry m_xPreviousSelected = null;

            public MasterSlaveMenu()
            {
                InitializeComponent();
            }

            /// <summary>
            /// Selects the entry only when it is already in the panel; an entry that is not in the
            /// panel returns false and leaves the current selection and frame unchanged.
            /// </summary>
            public bool TryShowEntry(MasterEntry xMaster)
            {
                try
                {
                    if (HasEntry(xMaster))
                    {
                        Master_Selected(xMaster);
                        return true;
                    }
                    else
                        return false;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// Counts every child of the panel, not only MasterEntry ones.
            /// </summary>
            public bool HasContent()
            {
                try
                {
                    if (EntryStackPanel.Children.Count > 0)
                        return true;
                    else
                        return false;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// New entries start with the normal brush and go at the end of the list. The entry is
            /// returned so the caller can fill it and set its Tag, which GetEntry and the Tag
            /// overload of RemoveEntry match on.
            /// </summary>
            public MasterEntry AddEntry()
            {
                try
                {
                    MasterEntry xMasterEntry = new MasterEntry(null);
                    xMasterEntry.MainBorder.Background = m_xMasterBG;
                    xMasterEntry.Selected += Master_Selected;
                    xMasterEntry.RequestSlaveControl += Master_RequestSlaveControl;
                    EntryStackPanel.Children.Add(xMasterEntry);
                    return xMasterEntry;
                }
                catch
                {
                    throw;
                }
            }
            public Control RemoveEntry(MasterEntry xEntry)
            {
                try
                {
                    // Clearing the frame and the selection first means a later Master_Selected
                    // won't repaint a removed entry, and the frame stops showing its slave.
                    if (xEntry == m_xPreviousSelected)
                    {
                        MainFrame.Content = null;
                        m_xPreviousSelected = null;
                    }
                    EntryStackPanel.Children.Remove(xEntry);
                    // The slave's child is taken before Dispose and handed back, so the caller
                    // gets that control after the entry itself is disposed.
                    Control xSlave = xEntry.Slave.Child;
                    xEntry.Dispose();
                    return xSlave;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// Removes the first entry whose Tag equals the given one and returns its slave's
            /// child, or null when nothing matches. The static Equals also counts two null tags as
            /// a match.
            /// </summary>
            public object RemoveEntry(object Tag)
            {
                try
                {
                    foreach (MasterEntry xEntry in EntryStackPanel.Children)
                    {
                        if (Equals(xEntry.Tag, Tag))
                        {
                            // Returning at once means the loop never advances after Children has
                            // changed.
                            return RemoveEntry(xEntry);
                        }
                    }
                    return null;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// Returns the first matching entry or null. Tag.Equals is called on each scanned
            /// entry's own Tag, so every entry checked before the match needs a non-null Tag.
            /// </summary>
            public MasterEntry GetEntry(object Tag)
            {
                try
                {
                    foreach (Control xControl in EntryStackPanel.Children)
                        if (xControl is MasterEntry xEntry)
                            if (xEntry.Tag.Equals(Tag))
                                return xEntry;
                    return null;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// Compares with ==, so it looks for that instance in the panel, not for an entry with
            /// an equal Tag.
            /// </summary>
            public bool HasEntry(MasterEntry xMasterEntry)
            {
                try
                {
                    foreach (Control xControl in EntryStackPanel.Children)
                        if (xControl is MasterEntry xEntry)
                            if (xEntry == xMasterEntry)
                                return true;
                    return false;
                }
                catch
                {
                    throw;
                }
            }
            /// <summary>
            /// Builds a snapshot array of the MasterEntry children, skipping any other child, so
            /// callers can loop over it while they change entries.
            /// </summary>
            public MasterEntry[] GetEntries()
            {
                try
                {
                    List<MasterEntry> entries = new List<MasterEntry>();
                    for (int i = 0; i < EntryStackPanel.Children.Count; i++)
                    {
                        if (EntryStackPanel.Children[i] is MasterEntry)
                        {
                            entries.Add(EntryStackPanel.Children[i] as MasterEntry);
                        }
                    }

                    return entries.ToArray();
                }
                catch
                {
                    throw;
                }
            }

            /// <summary>
            /// Resets the old selection to the normal brush before highlighting the new one.
            /// Selecting the entry that is already selected resets it and then highlights it again,
            /// so it stays highlighted, and the frame gets its Slave once more.
            /// </summary>
            void Master_Selected(MasterEntry xMaster)
            {
                if (m_xPreviousSelected != null)
                    m_xPreviousSelected.MainBorder.Background = m_xMasterBG;

                xMaster.MainBorder.Background = m_xMasterHighlightBG;

                xMaster.Slave.Show();
                MainFrame.Content = xMaster.Slave;
                m_xPreviousSelected = xMaster;
            }

            void Master_RequestSlaveControl(RequestSlaveControlEventArgs e)
            {
                RequestSlaveControl(e);
            }

            /// <summary>
            /// Cancels Back and Refresh navigation in the frame, so its content changes only
            /// through Master_Selected and RemoveEntry and stays the slave of the highlighted
            /// entry.
            /// </summary>
            private void MainFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
            {
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back || e.NavigationMode == System.Windows.Navigation.NavigationMode.Refresh)
                {
                    e.Cancel = true;
                }
            }
            /// <summary>
            /// Shows only entries whose child control's Tag contains the search text, ignoring
            /// case. For example, "Net" becomes "net" and matches a Tag of "Network". An empty box
            /// matches every entry whose child has a Tag, while entries with no child or no Tag
            /// stay collapsed whatever is typed.
            /// </summary>
            private void TextBox_TextChanged(object sender, EventArgs e)
            {
                try
                {
                    string sLower = SearchTextBox.Text.ToLower();
                    foreach (MasterEntry xEntry in GetEntries())
                    {
                        Control xChild = ((Control)xEntry.Child);
                        if (xChild != null && xChild.Tag != null && xChild.Tag.ToString().ToLower().Contains(sLower))
                        {
                            xEntry.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            xEntry.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                catch
                {
                    // Any failure in the filter shows a message box instead of escaping the
                    // handler.
                    CryMessagebox.Create("There went something wrong while searching for the entry");
                }
            }
        }
    }
}
