/*
 * Shows a header row of columns in HeaderGrid above a stack of entry rows in EntryStackpanel, with
 * rows placed, found and removed by their Tag string. The HeaderCount setter builds the header
 * columns. AddEntry copies the header's column count and widths at the time of the call into each
 * new ListBoxEntry, so later header changes do not reach rows already added. Clicks on clickable
 * rows come back through internal handlers and are raised again as EntryLeftClicked and
 * EntryRightClicked. Public methods run their work through the Dispatcher, and most failures are
 * appended to LibCrashReport.txt before a new Exception carrying the original text is thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for ListBox.xaml
    /// </summary>
    public partial class ListBox : UserControl
    {
        /// <summary>
        /// Holds the context menu that XAML defines on EntryStackpanel; the constructor assigns it,
        /// and it hides the inherited FrameworkElement.ContextMenu property of the control.
        /// </summary>
        public ContextMenu ContextMenu { get; private set; }

        /// <summary>
        /// Tuple of column count, column widths and header texts. Item2 and Item3 need at least
        /// Item1 elements, because the setter indexes them from 0 to Item1-1; extra elements are
        /// ignored. Example: (2, [Star, Auto], ["Name", "Size"]) gives two header TextBlocks, in
        /// columns 0 and 1.
        /// </summary>
        [Description("HeaderCount")]
        [Category("Options")]
        public System.Tuple<int, GridLength[], string[]> HeaderCount
        {
            set
            {
                // Only zero is rejected here; a negative count passes this check and then adds no
                // columns, since the loop below does not run.
                if (value.Item1 == 0)
                {
                    throw new Exception("The Header can not be empty, it needs to have at least one column!");
                }
                // Replacing the header clears the column definitions but removes only TextBlock
                // children, so any other element in HeaderGrid stays.
                if (HeaderGrid.ColumnDefinitions.Count() != 0)
                {
                    HeaderGrid.ColumnDefinitions.Clear();
                    // ToList copies the children first, because removing from the live collection
                    // while enumerating it would throw.
                    foreach (TextBlock xOld in HeaderGrid.Children.OfType<TextBlock>().ToList())
                    {
                        HeaderGrid.Children.Remove(xOld);
                    }
                }
                for (int i = 0; i < value.Item1; i++)
                {
                    HeaderGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = value.Item2[i] });
                    TextBlock vTextBlock = Layout.GetTextblock();
                    // Every column but the last gets a 3 left and 5 right margin, and the last
                    // keeps whatever margin Layout.GetTextblock gives. ListBoxEntry uses the same
                    // rule, so header and row texts line up.
                    if (i < (value.Item1 - 1))
                    {
                        vTextBlock.Margin = new Thickness(3, 0, 5, 0);
                    }
                    vTextBlock.Text = value.Item3[i];
                    Grid.SetColumn(vTextBlock, i);
                    HeaderGrid.Children.Add(vTextBlock);
                }
            }
            // Rebuilds the tuple from the grid instead of storing the value that was set. Each
            // column yields the text of its single child, or an empty string when it has zero or
            // several children.
            get
            {
                string[] asNames = new string[] { };
                GridLength[] axLengths = new GridLength[] { };
                //first get the size of all columns
                for (int iColumn = 0; iColumn < HeaderGrid.ColumnDefinitions.Count(); iColumn++)
                {
                    //and read the names
                    List<UIElement> childs = HeaderGrid.Children.Cast<UIElement>().Where(xElement => Grid.GetColumn(xElement) == iColumn).ToList();
                    if (childs.Count() == 1)
                    {
                        asNames = asNames.Append(((TextBlock)childs[0]).Text).ToArray();
                    }
                    else
                    {
                        asNames = asNames.Append("").ToArray();
                    }
                    axLengths = axLengths.Append(HeaderGrid.ColumnDefinitions[iColumn].Width).ToArray();
                }
                return new Tuple<int, GridLength[], string[]>(HeaderGrid.ColumnDefinitions.Count(), axLengths, asNames);
            }
        }

        /// <summary>
        /// Invokes when the Entry (MouseLeftButtonUp) is precced (Cant pass the event!)
        /// </summary>
        [Browsable(true)]
        public event Action<UserControl, string[]> EntryLeftClicked = new Action<UserControl, string[]>((Entry, Headers) => { });

        /// <summary>
        /// Invokes when the Entry (MouseRightButtonUp) is precced (Cant pass the event!)
        /// </summary>
        public event Action<UserControl, string[]> EntryRightClicked = new Action<UserControl, string[]>((Entry, Headers) => { });

        /// <summary>
        /// InitializeComponent must run first so EntryStackpanel exists before its menu is copied
        /// into the ContextMenu property that the ContextMenuOpening handler reads.
        /// </summary>
        public ListBox()
        {
            InitializeComponent();
            this.ContextMenu = EntryStackpanel.ContextMenu;
        }

        /// <summary>
        /// Only use inside the Main Thread/GUI Thread
        /// </summary>
        /// <param name="asTexts"> the value of the text</param>
        /// <param name="axForegroundColors">The foreground color of the text in same order as the columns, one value per column, if you want the same color for all columns add 0 at the end or just 1 value to set all</param>
        /// <param name="sName">Give the entry a unique nickname over this function, can later be used to identify the entry no child found.(look at <see cref="GetEntry(string)"/>)</param>
        /// <param name="bHighlightOnClick">If you want that the the entry changes its color when clicked, then set this to true.</param>
        public ListBoxEntry AddEntry(string[] asTexts, Brush[] axForegroundColors = null, string sName = "", bool bClickable = true, bool bHighlightOnClick = false, object Tag = null)
        {
            try
            {
                // An empty array is rejected. A null asTexts makes Count throw, and the outer
                // catch logs and wraps that error.
                if (asTexts.Count() == 0)
                {
                    throw new Exception("You can not add an empty entry!");
                }
                // Off the UI thread, the method calls itself again through the Dispatcher and
                // blocks the caller until the UI thread has built the entry, then returns that
                // entry.
                if (!this.Dispatcher.CheckAccess())
                {
                    var vInvokedResult = this.Dispatcher.BeginInvoke(new Func<ListBoxEntry>(() => { return this.AddEntry(asTexts, axForegroundColors, sName, bClickable, bHighlightOnClick, Tag); }));
                    vInvokedResult.Task.Wait();
                    return (ListBoxEntry)vInvokedResult.Result;
                }
                try
                {
                    // The header widths are copied into a new array so that the entry builds its
                    // own column definitions with the same sizes.
                    GridLength[] vColumnLengths = new GridLength[HeaderGrid.ColumnDefinitions.Count()];
                    for (int iColumn = 0; iColumn < HeaderGrid.ColumnDefinitions.Count(); iColumn++)
                    {
                        vColumnLengths[iColumn] = HeaderGrid.ColumnDefinitions[iColumn].Width;
                    }
                    // A null color array becomes an empty one, which ListBoxEntry treats as the
                    // default foreground for every column. asTexts must hold at least as many
                    // texts as there are header columns.
                    ListBoxEntry vListBoxEntry = new ListBoxEntry(HeaderGrid.ColumnDefinitions.Count(), vColumnLengths, asTexts.ToArray(), axForegroundColors == null ? new Brush[0] : axForegroundColors.ToArray(), bHighlightOnClick);

                    // The name goes into Tag, which GetEntry, HasEntry and RemoveEntry compare
                    // against. A blank or whitespace name leaves Tag unchanged.
                    if (!String.IsNullOrWhiteSpace(sName))
                    {
                        vListBoxEntry.Tag = sName;
                    }
                    // Non-clickable entries get no handlers, so their clicks never reach
                    // EntryLeftClicked or EntryRightClicked.
                    if (bClickable)
                    {
                        vListBoxEntry.MouseLeftClicked += Entry_ClickedLeftEvent;
                        vListBoxEntry.MouseRightClicked += Entry_ClickedRightEvent;
                    }
                    this.EntryStackpanel.Children.Add(vListBoxEntry);
                    return vListBoxEntry;
                }
                catch (Exception e)
                {
                    // An error thrown here is caught again by the outer catch, so it is logged
                    // twice and wrapped twice before it reaches the caller.
                    File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                    throw new Exception("Could not add the ListBox Entry; " + e.ToString());
                }
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                throw new Exception("Could not add the ListBox Entry; " + e.ToString());
            }
        }

        /// <summary>
        /// Add a simple progress entry with loading animation!
        /// </summary>
        /// <param name="sTaskName">Name of task to be done</param>
        /// <param name="sTaskInfo">Additinal info (optional)</param>
        public CryProgressionLogEntry AddEntry(string sTaskName, string sTaskInfo)
        {
            try
            {
                //Fix thread issue!
                if (!this.Dispatcher.CheckAccess())
                {
                    // Uses the same call through the Dispatcher as the other overload, here
                    // waiting on the DispatcherOperation itself.
                    var vInvokedResult = this.Dispatcher.BeginInvoke(new Func<CryProgressionLogEntry>(() => { return this.AddEntry(sTaskName, sTaskInfo); }));
                    vInvokedResult.Wait();
                    return (CryProgressionLogEntry)vInvokedResult.Result;
                }
                //Add the Entry!
                try
                {
                    CryProgressionLogEntry entry = new CryProgressionLogEntry();
                    entry.TaskText = sTaskName;
                    entry.TaskInfoText = sTaskInfo;
                    entry.VerticalAlignment = VerticalAlignment.Top;

                    // The task name is also the Tag, so GetEntry or RemoveEntry with that name
                    // finds this row. Several rows with the same name share one Tag, and
                    // RemoveEntry(string) removes all of them.
                    if (!String.IsNullOrWhiteSpace(sTaskName))
                    {
                        entry.Tag = sTaskName;
                    }
                    Grid.SetColumnSpan(entry, HeaderGrid.ColumnDefinitions.Count());
                    this.EntryStackpanel.Children.Add(entry);
                    return entry;
                }
                catch (Exception e)
                {
                    File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                    throw new Exception("Could not add the ListBox Entry; " + e.ToString());
                }
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                throw new Exception("Could not add the ListBox Entry; " + e.ToString());
            }
        }

        /// <summary>
        /// This is the most efficiant way of getting the "UIElement" with Tag "sName"!
        /// </summary>
        public Control GetEntry(string sName)
        {
            try
            {
                // Dispatcher.Invoke runs the scan synchronously, so this can be called from any
                // thread. It returns the first child whose Tag string equals sName, or null. A
                // child that is not a Control, or a Tag that is not a string, makes the cast
                // throw. A null sName matches the first child whose Tag is null.
                return this.Dispatcher.Invoke<Control>(() =>
                {
                    foreach (var item in this.EntryStackpanel.Children)
                    {
                        if ((String)((Control)item).Tag == sName)
                        {
                            return (Control)item;
                        }
                    }
                    return null;
                });
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                throw new Exception("Could not get the Entry '" + sName + "' from the ListBox.; " + e.ToString());
            }
        }

        /// <summary>
        /// This is the most efficiant way of checking if the Child "<paramref name="sName"/>" exsits!
        /// </summary>
        public bool HasEntry(string sName)
        {
            try
            {
                // Does the same linear scan and casts as GetEntry, but returns whether any child
                // matched instead of the child.
                return this.Dispatcher.Invoke<bool>(() =>
                {
                    foreach (var item in this.EntryStackpanel.Children)
                    {
                        if ((String)((Control)item).Tag == sName)
                        {
                            return true;
                        }
                    }
                    return false;
                });
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                throw new Exception("Could not remove the Entrys " + sName + " from the ListBox.; " + e.ToString());
            }
        }

        /// <summary>
        /// This is the most efficiant way of removing the "UIElement" with Tag "sName"!
        /// </summary>
        public void RemoveEntry(string sName)
        {
            try
            {
                // BeginInvoke queues the removal without waiting, so this method can return before
                // the entry is gone, and an exception inside the queued action does not reach this
                // catch.
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        if (this.EntryStackpanel.Children.Count != 0)
                        {
                            // Walks backwards so that removing index i does not shift children
                            // still to be checked. Every match is removed, not just the first.
                            for (int i = this.EntryStackpanel.Children.Count - 1; i >= 0; i--)
                            {
                                // Unlike GetEntry, this uses ToString and null-conditional access,
                                // so a non-string Tag compares by its text and a child that is not
                                // a FrameworkElement is skipped.
                                if ((this.EntryStackpanel.Children[i] as FrameworkElement)?.Tag?.ToString() == sName)
                                {
                                    this.EntryStackpanel.Children.Remove(this.EntryStackpanel.Children[i]);
                                }
                            }
                        }
                    }));
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                throw new Exception("Could not remove the Entrys " + sName + " from the ListBox.; " + e.ToString());
            }
        }

        /// <summary>
        /// This is the most efficiant way of removing the "UIElement" equal to "xElement"!
        /// </summary>
        public void RemoveEntry(ListBoxEntry xEntry)
        {
            try
            {
                // Waits on the queued removal, so the entry is gone when the method returns.
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        if (this.EntryStackpanel.Children.Count != 0)
                        {
                            this.EntryStackpanel.Children.Remove(xEntry);
                        }
                    })).Wait();
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                // The message names the entry by its Name property, not by the Tag that the string
                // overload matches.
                throw new Exception("Could not remove the Entrys " + xEntry.Name + " from the ListBox.; " + e.ToString());
            }
        }

        /// <summary>
        /// This is the most efficiant way of removing all childs from the ListBox!
        /// </summary>
        public void ClearListBox()
        {
            try
            {
                // Removes every child, progress entries included, and waits until that is done.
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                {
                    this.EntryStackpanel.Children.Clear();
                })).Wait();
            }
            catch (Exception e)
            {
                File.AppendAllText(LibProperties.LibExecutivePath + "LibCrashReport.txt", e.ToString(), Encoding.UTF8);
                throw new Exception("Could not remove all Entrys in the ListBox.; " + e.ToString());
            }
        }


        #region InternMethods

        /// <summary>
        /// Passes a row's click on to EntryLeftClicked subscribers. Both public events start with
        /// an empty handler, so Invoke never meets a null delegate.
        /// </summary>
        private void Entry_ClickedLeftEvent(UserControl Entry, string[] Headers)
        {
            this.EntryLeftClicked.Invoke(Entry, Headers);
        }
        private void Entry_ClickedRightEvent(UserControl Entry, string[] Headers)
        {
            this.EntryRightClicked.Invoke(Entry, Headers);
        }

        /// <summary>
        /// Cancels opening while the menu has no items, so an empty context menu is never shown.
        /// ListBoxEntry clears this menu's items on a right-click when its parent's Tag matches a
        /// fixed string.
        /// </summary>
        private void EntryStackpanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!this.ContextMenu.HasItems)
            {
                e.Handled = true;
            }
        }

        #endregion
    }
}
