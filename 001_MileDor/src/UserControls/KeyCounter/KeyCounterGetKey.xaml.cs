/*
 * A single hidden dialog that captures one key for a key tile. GetKey shows it modally, the
 * window's key-up handler records the virtual-key code and key name, and OK or Cancel hides it,
 * with bCancelled telling GetKey whether to build a new DefKeyHandler. The UpdateLabel overloads
 * copy text between the dialog's text box and a tile label, so they depend on the flag left by the
 * last GetKey call.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MileDor.UserControls.KeyCounter
{
    /// <summary>
    /// Interaction logic for KeyCounterGetKey.xaml
    /// </summary>
    public partial class KeyCounterGetKey : Window
    {
        /// <summary>
        /// One instance shared by every tile and created when the class is first used, so the last
        /// picked key text carries over between tiles.
        /// </summary>
        static KeyCounterGetKey instance = new KeyCounterGetKey();
        public int iKeyCode { get; set; }
        public bool bCancelled { get; set; }

        private KeyCounterGetKey() {
            InitializeComponent();
            // Focus on the OK button keeps key presses out of the text box, where Window_KeyUp
            // would ignore them.
            this.OkButton.Focus();
            this.bCancelled = true;
        }

        public static IKeyHandler GetKey(IKeyHandler handler)
        {
            try { 
                // Reset before each showing so that leaving the dialog any way but OK counts as a
                // cancel.
                instance.bCancelled = true;
                instance.ShowDialog();

                if (instance.bCancelled)
                    return handler;

                return new DefKeyHandler(instance.iKeyCode);
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Meant to run right after GetKey; does nothing if that call was cancelled.
        /// </summary>
        public static void UpdateLabel(TextBlock keyTextBlock)
        {
            try { 
                if (!instance.bCancelled)
                {
                    keyTextBlock.Dispatcher.Invoke(() => keyTextBlock.Text = instance.KeyTextBox.Text);
                }
            }
            catch(Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.Message);
            }
        }

        internal static void UpdateLabel(TextBlock keyTextBlock, string sText, bool bIgnoreCancel = false)
        {
            try { 
                if (!instance.bCancelled || bIgnoreCancel)
                {
                    keyTextBlock.Dispatcher.Invoke(() => { 
                        keyTextBlock.Text = sText;
                        // Also writes the dialog's text box so the next opening shows this key.
                        instance.KeyTextBox.Text = sText;
                    });
                }
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.Message);
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            try { 
                if (this.KeyTextBox.IsFocused) return;

                // For example, pressing A stores virtual-key code 65 and shows the text A.
                this.iKeyCode = System.Windows.Input.KeyInterop.VirtualKeyFromKey(e.Key);
                this.KeyTextBox.Text = e.Key.ToString();
                e.Handled = true;

            }
            catch (Exception ex)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception(ex.ToString());
            }
        }

        private void OkButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try { 
                bCancelled = false;
                this.Hide();
            }
            catch (Exception ex)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception(ex.ToString());
            }
        }

        private void CancelButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try { 
                // Hiding instead of closing keeps the static window reusable; bCancelled stays
                // true.
                this.Hide();
            }
            catch (Exception ex)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception(ex.ToString());
            }
        }
    }
}
