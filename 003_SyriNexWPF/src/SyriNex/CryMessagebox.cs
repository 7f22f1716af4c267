using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SyriNex.WPF;
using System.Diagnostics.CodeAnalysis;

namespace SyriNex
{
    public partial class CryMessagebox : Window
    {
        public CryMessagebox(string sMsg, MessageboxStyle eStyle, int iMaxInputCount = 0) 
        {
            try
            {
                InitializeComponent();

                // Forget the result of a previous messagebox.
                _msgButton = MessageboxButton.Canceled;

                // Set the window to the center of the screen.
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                // Set the button style to the desired one.
                switch (eStyle)
                {
                    case MessageboxStyle.YesNo:
                        YesNoGrid.Visibility = Visibility.Visible;
                        break;
                    case MessageboxStyle.Ok:
                        OkGrid.Visibility = Visibility.Visible;
                        break;
                    case MessageboxStyle.TextBox:
                        OkGrid.Visibility = Visibility.Visible;
                        InputTextBox.Visibility = Visibility.Visible;
                        InputTextBox.TextChanged += InputTextBox_TextChanged;
                        InputTextBox.Focus();
                        break;
                    default:
                        OkGrid.Visibility = Visibility.Visible;
                        break;
                }

                MsgInfo.Text = sMsg;
                _iMaxInputCount = iMaxInputCount;
            }
            catch
            {
                throw;
            }
        }

        #region Create Messagebox
        /// <summary>
        /// Create an Messagebox that allows you to select Yes or No. Also supports Ok and a Textbox with Ok.
        /// </summary>
        /// <param name="message">The Message Content</param>
        /// <param name="style">The Button Style of the Messagebox</param>
        /// <returns>A return of the given Buttons in a tuple</returns>
        public static MessageboxButton Create(string message, MessageboxStyle style)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                new CryMessagebox(message, style, 0).ShowDialog();
            }), TimeSpan.FromSeconds(5));
            return _msgButton;
        }

        /// <summary>
        /// Create an Messagebox that contains a Ok-Button
        /// </summary>
        /// <param name="message">The Message Content</param>
        public static void Create(string message)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                new CryMessagebox(message, MessageboxStyle.Ok, 0).ShowDialog();
            }), TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Create an Messagebox with a title that contains a Ok-Button
        /// </summary>
        /// <param name="sMsg">The Message Content</param>
        /// <param name="sTitle">The title of the window</param>
        public static void Create(string sMsg, string sTitle)
        {
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                new CryMessagebox(sMsg, MessageboxStyle.Ok, 0) { Title = sTitle }.ShowDialog();
            }), TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Create a Messagebox with a textbox
        /// </summary>
        /// <param name="sMsg">The Message Content</param>
        /// <param name="iMaxInputCount">If would like a maximum amount of chars set the number if not leave empty</param>
        /// <returns>Text from textbox + Close Button</returns>
        public static (string sContent, MessageboxButton button) CreateTextBox(string sMsg, int iMaxInputCount = 0)
        {
            try
            {
                return ((string, MessageboxButton))Application.Current.Dispatcher.Invoke(new Func<(string, MessageboxButton)>(delegate
                {
                    var input = new CryMessagebox(sMsg, MessageboxStyle.TextBox, iMaxInputCount);
                    input.ShowDialog();
                    return (input.InputTextBox.Text, _msgButton);
                }), TimeSpan.FromSeconds(5));
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region Events
        private void OKButton_ButtonClicked(object sender, EventArgs e)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            _msgButton = MessageboxButton.Ok;
#pragma warning restore CS0618 // Type or member is obsolete
            Close();
        }
        private void YesButton_ButtonClicked(object sender, EventArgs e)
        {
            _msgButton = MessageboxButton.Yes;
            Close();
        }
        private void NoButton_ButtonClicked(object sender, EventArgs e)
        {
            _msgButton = MessageboxButton.No;
            Close();
        }

        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (_iMaxInputCount != 0 && InputTextBox.Text.Count() >= _iMaxInputCount)
                {
                    if (InputTextBox.SelectionStart >= _iMaxInputCount)
                    {
                        InputTextBox.Text = InputTextBox.Text.Substring(0, _iMaxInputCount);
                        InputTextBox.SelectionStart = _iMaxInputCount;
                    }
                    else
                    {
                        int iStart = InputTextBox.SelectionStart;
                        InputTextBox.Text = InputTextBox.Text.Substring(0, _iMaxInputCount);
                        InputTextBox.SelectionStart = iStart;
                    }
                }
            }
            catch
            {
                Create("Something went wrong while checking the textbox");
            }
        }
        #endregion

        // Storing the Button
        private static MessageboxButton _msgButton = MessageboxButton.Canceled;
        private readonly int _iMaxInputCount;
    }
}
