/*
 * A checkbox entry for the nesting control, made of a label and a checked flag, both set through
 * SetProperty. As an INestItem it can sit in a GroupNest or NestingControl Items collection; it
 * starts with empty text and unchecked.
 */
#region NAMESPACE

namespace SyriNex.WPF
{
    public class CheckBoxNest : CryBaseModel, INestItem
    {
        private string _text = "";
        private bool _isChecked = false;

        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// The text of the checkbox.
        /// </summary>
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        /// <summary>
        /// <para>Type: <see cref="bool"/></para>
        /// Wether the checkbox is checked or not.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// Constructor. Used for XML and createing child items to a group item in the "NestingControl".
        /// </summary>
        public CheckBoxNest() { }
    }
}

#endregion
