/*
 * Implements a menu group: a control with a title, image, ID, color and style, plus an Items
 * collection of nested entries, which GroupMenu watches and searches. The group holds its own
 * IsCollapsed flag and a CollapseCommand that flips it, independent of the menu's.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace SyriNex.WPF.Menu
{
    /// <summary>
    /// XAML children of a group are placed into its Items collection.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class GroupMenuGroup : CryControl<GroupMenuGroup>, ICryGroup
    {
        /// <summary>
        /// No default is given, so GroupID is 0 until set; GroupMenu's ID lookup can then match it
        /// for 0.
        /// </summary>
        public static DependencyProperty GroupIDProperty =
            DependencyProperty.Register("GroupID", typeof(uint), typeof(GroupMenuGroup));

        public static DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(Uri), typeof(GroupMenuGroup));

        public static DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(GroupMenuGroup));

        public static DependencyProperty GroupColorProperty =
            DependencyProperty.Register("GroupColor", typeof(Brush), typeof(GroupMenuGroup),
                new PropertyMetadata(
                    new SolidColorBrush(Color.FromArgb(255, 0x45, 0x45, 0x45))));

        /// <summary>
        /// No default collection is registered; the constructor supplies one per instance, so
        /// groups never share Items.
        /// </summary>
        public static DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ObservableCollection<ContentControl>), typeof(GroupMenuGroup));

        public static DependencyProperty IsCollapsedProperty =
            DependencyProperty.Register("IsCollapsed", typeof(bool), typeof(GroupMenuGroup),
                new PropertyMetadata(false));

        public static DependencyProperty CollapseCommandProperty =
            DependencyProperty.Register("CollapseCommand", typeof(CryCommand), typeof(GroupMenuGroup));

        public static DependencyProperty GroupStyleProperty =
            DependencyProperty.Register("GroupStyle", typeof(GroupMenuStyleEnum), typeof(GroupMenuGroup),
                new PropertyMetadata(GroupMenuStyleEnum.LeftAligned));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public uint GroupID
        {
            get => (uint)GetValue(GroupIDProperty);
            set => SetValue(GroupIDProperty, value);
        }

        public Uri Image
        {
            get => (Uri)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public Brush GroupColor
        {
            get => (Brush)GetValue(GroupColorProperty);
            set => SetValue(GroupColorProperty, value);
        }

        public ObservableCollection<ContentControl> Items
        {
            get => (ObservableCollection<ContentControl>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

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

        public GroupMenuStyleEnum GroupStyle
        {
            get => (GroupMenuStyleEnum)GetValue(GroupStyleProperty);
            set => SetValue(GroupStyleProperty, value);
        }

        public GroupMenuGroup()
        {
            // Created before GroupMenu sees the group, so Items is available for GroupMenu to
            // subscribe to and for XAML children to fill.
            Items = new ObservableCollection<ContentControl>();
            // Same construction as GroupMenu's command, but it collapses only this group.
            CollapseCommand = new CryCommand(x => CollapseInvert(), () => true);
        }

        public void CollapseInvert()
        {
            IsCollapsed = !IsCollapsed;
        }
    }
}
