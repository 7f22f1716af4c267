/*
 * Models one row for ListBoxMvvM: an ordered set of text cells plus an optional Tag object that
 * travels with the row into the click events. The string constructors wrap each string in a
 * ListBoxItemContent, in argument order.
 */
using System.Collections.ObjectModel;
using System.Windows.Markup;

#region NAMESPACE

namespace SyriNex.WPF
{
    [ContentProperty(nameof(Contents))]
    public class ListBoxItemMvvM : CryBaseModel
    {
        private ObservableCollection<ListBoxItemContent> _contents = new ObservableCollection<ListBoxItemContent>();
        private object _tag = null;

        /// <summary>
        /// <para>Type: <see cref="ObservableCollection{T}"/></para>
        /// <para>Element 1: <see cref="ListBoxItemContent"/></para>
        /// This is the contents of the List Box Item.
        /// </summary>
        public ObservableCollection<ListBoxItemContent> Contents
        {
            get => _contents;
            set => SetProperty(ref _contents, value);
        }

        /// <summary>
        /// This is additional info that can be send along with the list item.
        /// </summary>
        public object Tag
        {
            get => _tag;
            set => SetProperty(ref _tag, value);
        }

        /// <summary>
        /// Constructor. Used for binding and intellisense. Use a different one for proper content.
        /// </summary>
        public ListBoxItemMvvM() { }

        /// <summary>
        /// Constructor. Used for making a MVVM with a ListBox. Send it a string array of items and it makes a MVVM for you.
        /// </summary>
        /// <param name="items"></param>
        public ListBoxItemMvvM(params string[] items)
        {
            // Each string becomes one cell in the order given; an empty array leaves Contents
            // empty, and a null array throws NullReferenceException at items.Length.
            for (int i = 0; i < items.Length; i++)
            {
                _contents.Add(new ListBoxItemContent(items[i]));
            }
        }

        /// <summary>
        /// Constructor. Used for making a MVVM with a ListBox. Send it a string array of items and it makes a MVVM for you.
        /// This constructor allows you to add additional information for example for a object id.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="items"></param>
        public ListBoxItemMvvM(object tag, params string[] items) : this(items)
        {
            // The chained constructor has already filled Contents. Overload choice matters: new
            // ListBoxItemMvvM("a", "b") binds to the string-only constructor and yields two cells,
            // while new ListBoxItemMvvM((object)"a", "b") reaches this one with tag "a" and one
            // cell.
            _tag = tag;
        }
    }
}

#endregion
