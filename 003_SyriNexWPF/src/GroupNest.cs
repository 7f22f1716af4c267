/*
 * A collapsible group for the nesting control. It holds INestItem children and is an INestItem
 * itself, so groups can hold other groups to any depth. The constructor wires CollapseCommand to
 * CollapseInvert, so running the command flips IsCollapsed.
 */
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;

#region NAMESPACE

namespace SyriNex.WPF
{
    [ContentProperty(nameof(Items))]
    public class GroupNest : CryBaseModel, INestItem
    {
        private string _title = "";
        /// <summary>
        /// No default, so GroupColor is null until set.
        /// </summary>
        private Brush _groupColor;
        /// <summary>
        /// Each group owns its own child collection from the start, so Items is never null unless
        /// null is assigned.
        /// </summary>
        private ObservableCollection<INestItem> _items = new ObservableCollection<INestItem>();
        private bool _isCollapsed = false;
        private CryCommand _collapseCommand;

        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// The title of the Group Box.
        /// </summary>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// <para>Type: <see cref="Brush"/></para>
        /// The group color of the Group Box.
        /// </summary>
        public Brush GroupColor
        {
            get => _groupColor;
            set => SetProperty(ref _groupColor, value);
        }

        public bool IsCollapsed
        {
            get => _isCollapsed;
            set => SetProperty(ref _isCollapsed, value);
        }

        /// <summary>
        /// The command that toggles the collapsed state of the group box.
        /// </summary>
        public CryCommand CollapseCommand
        {
            get => _collapseCommand;
            set => SetProperty(ref _collapseCommand, value);
        }

        /// <summary>
        /// <para>Type: <see cref="ObservableCollection{T}"/></para>
        /// <para>Element 1: <see cref="INestItem"/></para>
        /// All of the child items of the group box.
        /// </summary>
        public ObservableCollection<INestItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Constructor. Used for XML parsing or just for setting up a group. Use the DataTemplates to chose how the items are displayed with FrameworkElements.
        /// </summary>
        public GroupNest()
        {
            // The command ignores its parameter and is always enabled. CollapseCommand has a
            // public setter, so replacing it leaves CollapseInvert reachable only by direct calls.
            CollapseCommand = new CryCommand(
                (param) =>
                {
                    CollapseInvert();
                },
                () =>
                {
                    return true;
                });
        }

        public void CollapseInvert()
        {
            // Toggles, so two calls return IsCollapsed to where it started.
            IsCollapsed = !IsCollapsed;
        }
    }
}

#endregion
