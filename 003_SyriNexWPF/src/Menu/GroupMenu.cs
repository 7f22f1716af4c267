/*
 * Implements a collapsible side menu whose entries live in two observable collections, HeaderItems
 * and FooterItems, each holding menu items and nested groups. Whenever those collections or any
 * nested group's Items change, Items_CollectionChanged walks the added and removed elements
 * recursively and attaches or detaches handlers for each item's Pressed event and each group's own
 * CollectionChanged. A press therefore reaches SelectItem, which clears the previous selection,
 * marks the new item, raises the bubbling ItemPressed routed event and runs ItemPressedCommand.
 * Lookup, add and remove helpers walk the same tree depth-first, searching the header before the
 * footer.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SyriNex.Core.LibTools;
using SyriNex.WPF.Styles;

namespace SyriNex.WPF.Menu
{
    /// <summary>
    /// Elements written as children in XAML go into HeaderItems; footer entries have to be assigned
    /// through FooterItems explicitly.
    /// </summary>
    [ContentProperty(nameof(HeaderItems))]
    public class GroupMenu : ContentControl
    {
        /// <summary>
        /// Runs when a whole new collection is assigned to HeaderItems, so that handlers move from
        /// the old collection's entries to the new one's.
        /// </summary>
        public static DependencyProperty HeaderItemsProperty =
            DependencyProperty.Register("HeaderItems", typeof(ObservableCollection<ContentControl>),
                typeof(GroupMenu),
                new PropertyMetadata(new PropertyChangedCallback((dpobject,
                    dpchangedargs) =>
                {
                    if (dpobject is not GroupMenu menu)
                        return;
                    // The constructor's first assignment has a null old value, so the callback
                    // stops here; the constructor subscribes to the fresh collection itself.
                    if (dpchangedargs.OldValue is not ObservableCollection<ContentControl> oldvalue)
                        return;
                    if (dpchangedargs.NewValue is not ObservableCollection<ContentControl> newvalue)
                        return;
                    // Both collections are passed as the item lists of a Replace argument: every
                    // entry of the old collection is unbound and every entry of the new one is
                    // bound, including the contents of any nested groups.
                    oldvalue.CollectionChanged -= menu.Items_CollectionChanged;
                    newvalue.CollectionChanged += menu.Items_CollectionChanged;
                    menu.Items_CollectionChanged(menu, new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Replace,
                        newvalue, oldvalue));
                })));
        /// <summary>
        /// Same replacement handling as HeaderItems, applied to the footer collection.
        /// </summary>
        public static DependencyProperty FooterItemsProperty =
            DependencyProperty.Register("FooterItems", typeof(ObservableCollection<ContentControl>),
                typeof(GroupMenu),
                new PropertyMetadata(new PropertyChangedCallback((dpobject,
                    dpchangedargs) =>
                {
                    if (dpobject is not GroupMenu menu)
                        return;
                    if (dpchangedargs.OldValue is not ObservableCollection<ContentControl> oldvalue)
                        return;
                    if (dpchangedargs.NewValue is not ObservableCollection<ContentControl> newvalue)
                        return;
                    oldvalue.CollectionChanged -= menu.Items_CollectionChanged;
                    newvalue.CollectionChanged += menu.Items_CollectionChanged;
                    menu.Items_CollectionChanged(menu, new NotifyCollectionChangedEventArgs(
                        NotifyCollectionChangedAction.Replace,
                        newvalue, oldvalue));
                })));

        public double ExpandedMinWidth
        {
            get => (double)GetValue(ExpandedMinWidthProperty);
            set => SetValue(ExpandedMinWidthProperty, value);
        }

        public double ExpandedMinHeight
        {
            get => (double)GetValue(ExpandedMinHeightProperty);
            set => SetValue(ExpandedMinHeightProperty, value);
        }

        public bool ShowVisualSeparator
        {
            get => (bool)GetValue(ShowVisualSeparatorProperty);
            set => SetValue(ShowVisualSeparatorProperty, value);
        }

        /// <summary>
        /// Toggled by CollapseInvert, which CollapseCommand calls; nothing else in this class reads
        /// it.
        /// </summary>
        public bool IsCollapsed
        {
            get => (bool)GetValue(IsCollapsedProperty);
            set => SetValue(IsCollapsedProperty, value);
        }

        public CryCommand CollapseCommand
        {
            get => (CryCommand)GetValue(CollapseCommandProperty);
            set => SetValue(CollapseCommandProperty, value);
        }

        public Color ExpendButtonColor
        {
            get => (Color)GetValue(ExpendButtonColorProperty);
            set => SetValue(ExpendButtonColorProperty, value);
        }

        /// <summary>
        /// Wraps the routed ItemPressedEvent, so handlers can be attached here or on any ancestor
        /// the event bubbles through.
        /// </summary>
        [Browsable(true)]
        [Category("Behaviour")]
        public event RoutedEventHandler ItemPressed
        {
            add => AddHandler(ItemPressedEvent, value);
            remove => RemoveHandler(ItemPressedEvent, value);
        }

        public ObservableCollection<ContentControl> HeaderItems
        {
            get => (ObservableCollection<ContentControl>)GetValue(HeaderItemsProperty);
            set => SetValue(HeaderItemsProperty, value);
        }

        public ObservableCollection<ContentControl> FooterItems
        {
            get => (ObservableCollection<ContentControl>)GetValue(FooterItemsProperty);
            set => SetValue(FooterItemsProperty, value);
        }

        public CryCommand ItemPressedCommand
        {
            get => (CryCommand)GetValue(ItemPressedCommandProperty);
            set => SetValue(ItemPressedCommandProperty, value);
        }

        public Brush SelectedItemColor
        {
            get => (Brush)GetValue(SelectedItemColorProperty);
            set => SetValue(SelectedItemColorProperty, value);
        }

        public bool SelectFirstHeaderItemAfterInit
        {
            get => (bool)GetValue(SelectFirstHeaderItemAfterInitProperty);
            set => SetValue(SelectFirstHeaderItemAfterInitProperty, value);
        }

        public bool SelectFirstFooterItemAfterInit
        {
            get => (bool)GetValue(SelectFirstFooterItemAfterInitProperty);
            set => SetValue(SelectFirstFooterItemAfterInitProperty, value);
        }

        public GroupMenuStyleEnum MenuStyle
        {
            get => (GroupMenuStyleEnum)GetValue(MenuStyleProperty);
            set => SetValue(MenuStyleProperty, value);
        }

        /// <summary>
        /// Held weakly so that an entry removed from the menu is not kept alive just because it was
        /// the last one selected.
        /// </summary>
        public WeakReference<ICryMenuItem> LastSelectedItem { get; private set; }

        /// <summary>
        /// Each instance gets its own pair of collections and subscribes to them directly, because
        /// the property callback ignores this first assignment.
        /// </summary>
        public GroupMenu()
        {
            HeaderItems = new ObservableCollection<ContentControl>();
            HeaderItems.CollectionChanged += Items_CollectionChanged;
            FooterItems = new ObservableCollection<ContentControl>();
            FooterItems.CollectionChanged += Items_CollectionChanged;
            // The command is built from a delegate that ignores its parameter and flips
            // IsCollapsed, and one that always returns true.
            CollapseCommand = new CryCommand(x => CollapseInvert(), () => true);
            Loaded += GroupMenu_Loaded;
            // The style is assigned and then ApplyTemplate is called so the visual tree from that
            // style's template is built during construction.
            Style = StyleLoaderHelper.GetStyle("GroupMenu", "GroupMenuStyle");
            ApplyTemplate();
        }

        /// <summary>
        /// Runs the optional initial selection once. If both flags are set, the header item is
        /// selected first and then replaced by the footer item, so the footer item ends up as the
        /// selection.
        /// </summary>
        private void GroupMenu_Loaded(object sender, RoutedEventArgs e)
        {
            if (SelectFirstHeaderItemAfterInit)
                SelectFirstInHeader();
            if (SelectFirstFooterItemAfterInit)
                SelectFirstInFooter();
            // Loaded can fire again each time the control re-enters the visual tree; unsubscribing
            // keeps a later reload from overriding the user's selection.
            Loaded -= GroupMenu_Loaded;
        }

        /// <summary>
        /// Call after Initializing to highlight the first Menu Item from the header
        /// </summary>
        public void SelectFirstInHeader()
        {
            if (HeaderItems.Count == 0)
                return;
            // Only the first top-level entry is examined; if it is not an ICryMenuItem, nothing is
            // selected and no deeper search is made.
            if (HeaderItems[0] is not ICryMenuItem item)
                return;
            SelectItem(item);
        }

        /// <summary>
        /// Call after Initializing to highlight the first Menu Item from the footer
        /// </summary>
        public void SelectFirstInFooter()
        {
            if (FooterItems.Count == 0)
                return;
            if (FooterItems[0] is not ICryMenuItem item)
                return;
            SelectItem(item);
        }

        public void SelectItem(ICryMenuItem itemToSelect)
        {
            // The previous item is deselected only if it is still alive. Selecting the already
            // selected item clears it and then sets it again, so the event and command still fire.
            if (LastSelectedItem?.TryGetTarget(out var lastSelectedItem) == true)
                lastSelectedItem.Selected = false;
            LastSelectedItem = new WeakReference<ICryMenuItem>(itemToSelect);
            itemToSelect.Selected = true;
            // The selected item is the event's source, so handlers can read it from
            // RoutedEventArgs.Source.
            RaiseEvent(new RoutedEventArgs(ItemPressedEvent, itemToSelect));
            // CanExecute is asked with null while Execute receives the item; the command runs only
            // when CanExecute returns true.
            if (ItemPressedCommand?.CanExecute(null) == true)
                ItemPressedCommand.Execute(itemToSelect);
        }

        public void CollapseInvert()
        {
            IsCollapsed = !IsCollapsed;
        }

        /// <summary>
        /// The header is searched before the footer, so if both contain the name, the header's
        /// match is returned. Null means no match in either section.
        /// </summary>
        public ContentControl GetItemByName(string name)
        {
            if (FindItemByName(HeaderItems, name) is { } headerItem) return headerItem;
            if (FindItemByName(FooterItems, name) is { } footerItem) return footerItem;
            return null;
        }

        public ContentControl GetItemByTitle(string title)
        {
            if (FindItemByTitle(HeaderItems, title) is { } headerItem) return headerItem;
            if (FindItemByTitle(FooterItems, title) is { } footerItem) return footerItem;
            return null;
        }

        public ContentControl GetItemByTag(object tag)
        {
            if (FindItemByTag(HeaderItems, tag) is { } headerItem) return headerItem;
            if (FindItemByTag(FooterItems, tag) is { } footerItem) return footerItem;
            return null;
        }

        public GroupMenuGroup GetGroupByName(string name)
        {
            if (FindGroupByName(HeaderItems, name) is { } headerGroup) return headerGroup;
            if (FindGroupByName(FooterItems, name) is { } footerGroup) return footerGroup;
            return null;
        }

        /// <summary>
        /// Unlike the other group lookups, this returns the group typed as ContentControl.
        /// </summary>
        public ContentControl GetGroupByID(uint id)
        {
            if (FindGroupByID(HeaderItems, id) is { } headerGroup) return headerGroup;
            if (FindGroupByID(FooterItems, id) is { } footerGroup) return footerGroup;
            return null;
        }

        public GroupMenuGroup GetGroupByTitle(string title)
        {
            if (FindGroupByTitle(HeaderItems, title) is { } headerGroup) return headerGroup;
            if (FindGroupByTitle(FooterItems, title) is { } footerGroup) return footerGroup;
            return null;
        }

        /// <summary>
        /// Adds the given object to the specified Group. If the Group does not exist, creats a new one.
        /// </summary>
        /// <param name="title">Title of the Menu Item</param>
        /// <param name="image">Image of the Menu Item</param>
        /// <param name="grouptitle">Title of the Group</param>
        /// <param name="tag">Tag of the Menu Item</param>
        /// <param name="position">Position where to insert the Menu Item</param>
        /// <param name="addToFooter">Should the Group be added to footer or header</param>
        /// <returns>the added `CryMenuItem`</returns>
        public CryMenuItem AddEntryToGroupByTitle(string title,
                                                  Uri image,
                                                  string grouptitle, object tag = null,
                                                  int position = -1, bool addToFooter = false)
        {
            //Get Group
            var group = GetGroupByTitle(grouptitle);
            //If No group is present, create a new one
            if (group == null)
            {
                // A new group gets only a title; its Name stays unset, so GetGroupByName will not
                // find it.
                group = new GroupMenuGroup
                {
                    Title = grouptitle,
                };
                // Position only decides where a newly created group goes among the top-level
                // entries; -1 appends it. Other values go to Insert, which throws
                // ArgumentOutOfRangeException below zero or above Count. An existing group found
                // anywhere, header or footer, is reused whatever addToFooter says.
                if (!addToFooter)
                {
                    if (position != -1)
                        HeaderItems.Insert(position, group);
                    else
                        HeaderItems.Add(group);
                }
                else
                {
                    if (position != -1)
                        FooterItems.Insert(position, group);
                    else
                        FooterItems.Add(group);
                }
            }

            //Add to the found/created group
            var cmi = new CryMenuItem
            {
                Title = title,
                Tag = tag,
            };
            // The entry is always appended to the end of the group. Adding it to the bound group's
            // Items triggers Items_CollectionChanged, which attaches its Pressed handler.
            group.Items.Add(cmi);

            return cmi;
        }

        /// <summary>
        /// Adds the given object to the specified Group. If the Group does not exist, creats a new one.
        /// </summary>
        /// <param name="title">Title of the Menu Item</param>
        /// <param name="image">Image of the Menu Item</param>
        /// <param name="groupname">Name of the Group</param>
        /// <param name="grouptitle">Title of the Group</param>
        /// <param name="tag">Tag of the Menu Item</param>
        /// <param name="position">Position where to insert the Menu Item</param>
        /// <param name="addToFooter">Should the Group be added to footer or header</param>
        /// <returns>the added `CryMenuItem`</returns>
        public CryMenuItem AddEntryToGroupByName(string title,
                                                 Uri image,
                                                 string groupname,
                                                 string grouptitle = "", object tag = null,
                                                 int position = -1, bool addToFooter = false)
        {
            //Get Group
            var group = GetGroupByName(groupname);
            //If No group is present, create a new one
            if (group == null)
            {
                // The group is created with both the given name and title, so later calls with the
                // same groupname reuse it. With the default title the group shows an empty title.
                group = new GroupMenuGroup
                {
                    Title = grouptitle,
                    Name = groupname,
                };
                if (!addToFooter)
                {
                    if (position != -1)
                        HeaderItems.Insert(position, group);
                    else
                        HeaderItems.Add(group);
                }
                else
                {
                    if (position != -1)
                        FooterItems.Insert(position, group);
                    else
                        FooterItems.Add(group);
                }
            }

            //Add to the found/created group
            var cmi = new CryMenuItem
            {
                Title = title,
                Tag = tag,
            };
            group.Items.Add(cmi);

            return cmi;
        }

        /// <summary>
        /// Searches for the specified Tag and removes the Menu Item with the tag.
        /// </summary>
        /// <param name="tag">Tag of the wanted Item to remove</param>
        public void RemoveItemByTag(object tag)
        {
            //Check Header
            {
                // Removal is tried in the header first and the method returns after the first hit,
                // so at most one element is removed per call.
                GroupMenuGroup parentGroup = null;
                var foundItem = RecursiveSearch(ref parentGroup, HeaderItems, tag);
                if (foundItem != null)
                {
                    // If the hit sits inside a group, it is removed from that group's Items. If it
                    // is a top-level entry, it is removed from the section directly.
                    if (parentGroup != null)
                    {
                        parentGroup.Items.Remove(foundItem);
                        // A group left empty is removed from the section's top-level list. For a
                        // nested group this Remove finds nothing and the empty group stays.
                        if (parentGroup.Items.Count == 0)
                            HeaderItems.Remove(parentGroup);
                    }
                    else
                        HeaderItems.Remove(foundItem);
                    return;
                }
            }

            //Check Footer
            {
                GroupMenuGroup parentGroup = null;
                var foundItem = RecursiveSearch(ref parentGroup, FooterItems, tag);
                if (foundItem != null)
                {
                    if (parentGroup != null)
                    {
                        parentGroup.Items.Remove(foundItem);
                        if (parentGroup.Items.Count == 0)
                            FooterItems.Remove(parentGroup);
                    }
                    else
                        FooterItems.Remove(foundItem);
                }
            }
        }

        /// <summary>
        /// Depth-first search by tag. The ref parameter lets the search report a group back to
        /// RemoveItemByTag along with the element it finds.
        /// </summary>
        private ContentControl RecursiveSearch(ref GroupMenuGroup parentGroup, IList source, object tag)
        {
            foreach (ContentControl mi in source)
            {
                if (mi is GroupMenuGroup group)
                {
                    // A group whose own tag matches is returned before its children are searched.
                    // A null tag on an element never matches, because the null-conditional
                    // comparison yields null rather than true.
                    if (group.Tag?.Equals(tag) == true)
                        return group;
                    // parentGroup is overwritten with each group before its children are searched.
                    // If nothing matches inside the group, parentGroup is restored and the loop
                    // continues with the next sibling.
                    var outerGroup = parentGroup;
                    parentGroup = group;
                    var recursiveResult = RecursiveSearch(ref parentGroup, @group.Items, tag);
                    if (recursiveResult == null)
                    {
                        parentGroup = outerGroup;
                        continue;
                    }
                    return recursiveResult;
                }
                if (mi.Tag?.Equals(tag) == true)
                    return mi;
            }

            return null;
        }

        /// <summary>
        /// Keeps handler wiring in step with the menu tree. Removed elements lose their Pressed or
        /// CollectionChanged subscriptions and added ones gain them, so a press anywhere in the
        /// tree reaches Item_Pressed.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The unbind pass mirrors the bind pass, so an element removed and added again ends up
            // with exactly one subscription.
            void RecursiveUnbind(IList source)
            {
                try
                {
                    foreach (ContentControl item in source)
                    {
                        if (item is ICryMenuItem cryMenuItem)
                        {
                            cryMenuItem.Pressed -= Item_Pressed;
                        }
                        else if (item is GroupMenuGroup groupItem)
                        {
                            // Each group's Items collection is detached along with all of its
                            // descendants, so changes inside a removed group no longer reach this
                            // menu.
                            groupItem.Items.CollectionChanged -= Items_CollectionChanged;
                            RecursiveUnbind(groupItem.Items);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an element that is not a ContentControl, is recorded
                    // with ExceptionManager and then rethrown to the caller.
                    ExceptionManager.AddException(ex);
                    throw;
                }
            }

            void RecursiveBind(IList source)
            {
                try
                {
                    foreach (ContentControl item in source)
                    {
                        if (item is ICryMenuItem cryMenuItem)
                        {
                            cryMenuItem.Pressed += Item_Pressed;
                        }
                        else if (item is GroupMenuGroup groupItem)
                        {
                            // Subscribing to each group's Items means entries later added to a
                            // nested group are bound through this same handler.
                            groupItem.Items.CollectionChanged += Items_CollectionChanged;
                            RecursiveBind(groupItem.Items);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.AddException(ex);
                    throw;
                }
            }

            if (e == null)
                return;

            // For a Replace, old items are unbound before new ones are bound. Reusing an item in
            // both lists therefore leaves it subscribed once.
            if (e.OldItems != null)
                RecursiveUnbind(e.OldItems);

            if (e.NewItems != null)
                RecursiveBind(e.NewItems);
        }

        /// <summary>
        /// Raised by an item's Pressed event; senders that are not ICryMenuItem are ignored.
        /// </summary>
        private void Item_Pressed(object sender, RoutedEventArgs e)
        {
            if (sender is not ICryMenuItem item)
                return;
            SelectItem(item);
        }

        /// <summary>
        /// The default brush is gray. The same brush instance is shared by every GroupMenu that
        /// does not set its own.
        /// </summary>
        public static DependencyProperty SelectedItemColorProperty =
            DependencyProperty.Register("SelectedItemColor", typeof(Brush), typeof(GroupMenu),
                new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

        public static DependencyProperty ItemPressedCommandProperty =
            DependencyProperty.Register("ItemPressedCommand", typeof(CryCommand), typeof(GroupMenu));

        /// <summary>
        /// The event bubbles, so a window or parent panel can handle ItemPressed without a
        /// reference to this menu.
        /// </summary>
        public static readonly RoutedEvent ItemPressedEvent = EventManager.RegisterRoutedEvent("ItemPressed",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GroupMenu));

        /// <summary>
        /// The default minimum width is 200 and the default minimum height is 40; nothing in this
        /// class reads either value.
        /// </summary>
        public static DependencyProperty ExpandedMinWidthProperty =
            DependencyProperty.Register("ExpandedMinWidth", typeof(double), typeof(GroupMenu),
                new PropertyMetadata(200d));

        public static DependencyProperty ExpandedMinHeightProperty =
            DependencyProperty.Register("ExpandedMinHeight", typeof(double), typeof(GroupMenu),
                new PropertyMetadata(40d));

        public static DependencyProperty ShowVisualSeparatorProperty =
            DependencyProperty.Register("ShowVisualSeparator", typeof(bool), typeof(GroupMenu),
                new PropertyMetadata(true));

        public static DependencyProperty IsCollapsedProperty =
            DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(GroupMenu),
                new PropertyMetadata(false));

        public static DependencyProperty CollapseCommandProperty =
            DependencyProperty.Register("CollapseCommand", typeof(CryCommand), typeof(GroupMenu));

        public static DependencyProperty ExpendButtonColorProperty =
            DependencyProperty.Register("ExpendButtonColor", typeof(Color), typeof(GroupMenu),
                new PropertyMetadata(Colors.White));

        public static DependencyProperty SelectFirstHeaderItemAfterInitProperty =
            DependencyProperty.Register("SelectFirstHeaderItemAfterInit", typeof(bool), typeof(GroupMenu),
                new PropertyMetadata(false));

        public static DependencyProperty SelectFirstFooterItemAfterInitProperty =
            DependencyProperty.Register("SelectFirstFooterItemAfterInit", typeof(bool), typeof(GroupMenu),
                new PropertyMetadata(false));

        public static DependencyProperty MenuStyleProperty =
            DependencyProperty.Register("MenuStyle", typeof(GroupMenuStyleEnum), typeof(GroupMenu),
                new PropertyMetadata(GroupMenuStyleEnum.LeftAligned));

        /// <summary>
        /// Depth-first search by Name. A group is tested before its children, so a group and an
        /// entry inside it with the same name yield the group.
        /// </summary>
        private static ContentControl FindItemByName(IList source, string name)
        {
            foreach (ContentControl item in source)
            {
                if (item is GroupMenuGroup mi)
                {
                    if (mi.Name == name)
                        return mi;
                    var found = FindItemByName(mi.Items, name);
                    if (found != null)
                        return found;
                    continue;
                }

                if (item.Name == name)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Groups are matched by their own Title and searched recursively. Other elements match
        /// only if they implement ICryMenuItem, so a plain ContentControl is never returned.
        /// </summary>
        private static ContentControl FindItemByTitle(IList source, string title)
        {
            foreach (ContentControl item in source)
            {
                if (item is GroupMenuGroup mi)
                {
                    if (mi.Title == title)
                        return mi;
                    var found = FindItemByTitle(mi.Items, title);
                    if (found != null)
                        return found;
                    continue;
                }

                if (item is ICryMenuItem cmi && cmi is ContentControl cryMenuItemControl &&
                    cmi.Title == title)
                    return cryMenuItemControl;
            }

            return null;
        }

        /// <summary>
        /// Depth-first search by tag, with groups tested before their contents. A null Tag on an
        /// entry never matches.
        /// </summary>
        private static ContentControl FindItemByTag(IList source, object tag)
        {
            foreach (ContentControl item in source)
            {
                if (item is GroupMenuGroup mi)
                {
                    if (mi.Tag?.Equals(tag) == true)
                        return mi;
                    var found = FindItemByTag(mi.Items, tag);
                    if (found != null)
                        return found;
                    continue;
                }

                if (item.Tag?.Equals(tag) == true)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Only groups are examined and descended into; entries are skipped. This makes the first
        /// group with the name, in depth-first order, the result.
        /// </summary>
        private static GroupMenuGroup FindGroupByName(IList source, string name)
        {
            foreach (var item in source)
            {
                if (item is GroupMenuGroup mi)
                {
                    if (mi.Name == name)
                        return mi;
                    var found = FindGroupByName(mi.Items, name);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        /// <summary>
        /// GroupID defaults to 0 for any group that does not set it, so searching for 0 returns the
        /// first such group.
        /// </summary>
        private static ContentControl FindGroupByID(IList source, uint id)
        {
            foreach (var item in source)
            {
                if (item is GroupMenuGroup mi)
                {
                    if (mi.GroupID == id)
                        return mi;
                    var found = FindGroupByID(mi.Items, id);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Same traversal as FindGroupByName, keyed by Title; the null check on Title is done by
        /// string equality, so a null title matches a group whose Title is unset.
        /// </summary>
        private static GroupMenuGroup FindGroupByTitle(IList source, string title)
        {
            foreach (var item in source)
            {
                if (item is not GroupMenuGroup mi)
                    continue;
                if (mi.Title == title)
                    return mi;
                var found = FindGroupByTitle(mi.Items, title);
                if (found != null)
                    return found;
            }

            return null;
        }
    }
}
