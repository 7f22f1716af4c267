/*
 * A text box entry for the nesting control, with editable text and a slot for a button command.
 * The class stores ButtonPressedCommand but never runs it, and the command is null until the owner
 * assigns one.
 */
using System.Windows.Input;

#region NAMESPACE

namespace SyriNex.WPF
{
    public class TextBoxNest : CryBaseModel, INestItem
    {
        /// <summary>
        /// Starts empty, so Text is null only if null is assigned.
        /// </summary>
        private string _text = "";
        private ICommand _buttonPressedCommand;

        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// The text of the textbox.
        /// </summary>
        public string Text
        {
            get => _text;
            set => SetProperty(ref _text, value);
        }

        /// <summary>
        /// <para>Type: <see cref="ICommand"/></para>
        /// The command associated with the button press of the Folder or File button.
        /// </summary>
        public ICommand ButtonPressedCommand
        {
            get => _buttonPressedCommand;
            set => SetProperty(ref _buttonPressedCommand, value);
        }

        /// <summary>
        /// Constructor. Used for XML and createing child items to a group item in the "NestingControl".
        /// </summary>
        public TextBoxNest() { }
    }
}

#endregion
