/*
 * Modal dialog that shows a message and a list of strings and records whether the user answered
 * Yes or No. Create builds and shows it on the application's UI thread through the dispatcher and
 * returns the recorded answer once the dialog closes. The Yes and No handlers set the answer and
 * then close the window.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using SyriNex.WPF;

namespace SyriNex
{
    /// <summary>
    /// Interaction logic for CryListMessagebox.xaml
    /// </summary>
    public partial class CryListMessagebox : CryWindowDesignable
    {
        /// <summary>
        /// Stays Canceled unless a Yes or No handler runs first, so closing the window any other
        /// way reports Canceled.
        /// </summary>
        MessageboxButton _msgButton = MessageboxButton.Canceled;

        public CryListMessagebox(string title, string msg, string listheader,
            params IEnumerable[] items)
        {
            try
            {
                InitializeComponent();
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Title = title;
                MsgInfo.Text = msg;
                Header.Header = listheader;
                // Each argument is cast to string, so callers pass strings (a string is itself an
                // IEnumerable); each one becomes a single list row.
                foreach (string v in items)
                {
                    ListBox.Items.Add(v);
                }
            }
            catch { throw; }
        }

        public static MessageboxButton Create(string title, string msg, string listheader,
            params IEnumerable[] items)
        {
            try
            {
                return (MessageboxButton)Application.Current.Dispatcher.Invoke(new Func<MessageboxButton>(() =>
                {
                    CryListMessagebox listMsgBox = new CryListMessagebox(title, msg, listheader, items);
                    listMsgBox.ShowDialog();
                    return listMsgBox._msgButton;
                }), TimeSpan.FromSeconds(5));
            }
            catch { throw; }
        }

        #region Buttons
        private void YesButton_ButtonClicked(object sender, EventArgs e)
        {
            _msgButton = MessageboxButton.Yes;
            this.Close();
        }

        private void NoButton_ButtonClicked(object sender, EventArgs e)
        {
            _msgButton = MessageboxButton.No;
            this.Close();
        }

        #endregion
    }
}
