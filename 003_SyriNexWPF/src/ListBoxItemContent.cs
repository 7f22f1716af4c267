/*
 * Holds the text of a single cell in a ListBoxItemMvvM row; ListBoxItemMvvM(string[]) creates one
 * per string.
 */
using System.Windows.Markup;

#region NAMESPACE

namespace SyriNex.WPF
{
    [ContentProperty(nameof(Content))]
    public class ListBoxItemContent : CryBaseModel
    {
        /// <summary>
        /// Starts as an empty string, so Content is null only when null is set or passed to the
        /// constructor.
        /// </summary>
        private string _content = "";

        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// This is the string of the list box item.
        /// </summary>
        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        /// <summary>
        /// Constructor. If you want to send it Strings, use <see cref="ListBoxItemMvvM(string[])"/>
        /// </summary>
        public ListBoxItemContent() { }

        /// <summary>
        /// Constructor. If you want to send it Strings, us <see cref="ListBoxItemMvvM(string[])"/>.
        /// </summary>
        public ListBoxItemContent(string content)
        {
            // Assigns the field directly, so no property setter runs during construction.
            _content = content;
        }
    }
}

#endregion
