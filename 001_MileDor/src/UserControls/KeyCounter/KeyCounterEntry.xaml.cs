/*
 * A WPF tile that shows one bound key and flashes while that key is held. A caller assigns the key
 * through the picker dialog on click, through SetKey or through ResetKey, then polls Process.
 * Process asks the current IKeyHandler whether the key is down, counts each new press once, and
 * drives a white-to-black fade whose color is applied on the UI thread. SetColor and ResetColor
 * swap the resting background that the fade returns to.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MileDor.UserControls.KeyCounter
{
    /// <summary>
    /// Interaction logic for KeyCounterEntry.xaml
    /// </summary>
    public partial class KeyCounterEntry : UserControl
    {
        /// <summary>
        /// Starts as the NoKeyHandler instance and is replaced whenever a key is picked, set or
        /// reset.
        /// </summary>
        internal IKeyHandler Handler { get; set; }
        private Brush defaultBGColor;

        /// <summary>
        /// Current fade channels, kept in 0..255: set to 255 on a press and lowered by 15 on each
        /// released Process call.
        /// </summary>
        private int colorR;
        private int colorG;
        private int colorB;

        /// <summary>
        /// True while the key was down on the last Process call, so a held key counts only once.
        /// </summary>
        private bool state;

        internal KeyCounterEntry(Brush? xBGColor, Brush? xTextColor)
        {
            try { 
                InitializeComponent();
                this.Handler = NoKeyHandler.Get();
                if(xBGColor != null)
                {
                    this.MainGrid.Background = xBGColor;
                    this.defaultBGColor = xBGColor;
                } else
                {
                    // Without a given color, the XAML background becomes the color the fade
                    // returns to.
                    this.defaultBGColor = this.MainGrid.Background;
                }

                if(xTextColor != null)
                {
                    this.KeyText.Foreground = xTextColor;
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        private void Grid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try { 
                // The dialog returns the old handler when cancelled, so a cancel leaves the
                // binding as it was; UpdateLabel then copies the dialog text only if the dialog
                // was confirmed.
                this.Handler = KeyCounterGetKey.GetKey(this.Handler);
                KeyCounterGetKey.UpdateLabel(this.KeyText);
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        internal void SetKey(int iKeyCode)
        {
            try {
                // Queued on the dispatcher so this can be called from a non-UI thread; the handler
                // swap happens when the queue runs, not by the time this returns.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.Handler = new DefKeyHandler(iKeyCode);
                    string sText = System.Windows.Input.KeyInterop.KeyFromVirtualKey(iKeyCode).ToString();
                    KeyCounterGetKey.UpdateLabel(this.KeyText, sText, true);
                }));
            }
            catch(Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        internal void ResetKey() 
        {
            try
            {
                this.Handler = NoKeyHandler.Get();
                // Passing true ignores the dialog's cancel flag, so the label and the shared
                // dialog's text box are always cleared.
                KeyCounterGetKey.UpdateLabel(this.KeyText, "", true);

            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Returns 1 only on the call where the key goes from up to down, 0 otherwise. Example:
        /// once released after a press, the channels go 255, 240, ... 15, 0, so the 17th released
        /// call restores the resting background.
        /// </summary>
        internal byte Process()
        {
            try { 
                byte retVal = 0;
                if (this.Handler.Handle())
                {
                    this.colorR = 255;
                    this.colorG = 255;
                    this.colorB = 255;

                    if (!this.state)
                    {
                        this.state = true;
                        retVal = 1;
                    }

                    this.UpdateColor();
                }
                else
                {
                    this.state = false;
                    this.colorR = System.Math.Max(this.colorR - 15, 0);
                    this.colorG = System.Math.Max(this.colorG - 15, 0);
                    this.colorB = System.Math.Max(this.colorB - 15, 0);

                    // Once all channels reach zero the resting brush is restored rather than
                    // leaving the tile black.
                    if (this.colorR > 0 || this.colorG > 0 || this.colorB > 0)
                    {
                        this.UpdateColor();
                    }
                    else
                    {
                        this.ResetColor();
                    }
                }
                return retVal;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        internal void ResetColor()
        {
            try {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.MainGrid.Background = this.defaultBGColor;
                }));
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        internal void UpdateColor()
        {
            try{ 
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The lambda reads the color fields when it runs, so a later Process call may
                    // change them before it does.
                    this.MainGrid.Background = new SolidColorBrush(Color.FromArgb(255, System.Convert.ToByte(this.colorR),
                        System.Convert.ToByte(this.colorG), System.Convert.ToByte(this.colorB)));
                }));
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }

        internal void SetColor(Brush ForegroundColor, Brush bgColor)
        {
            try { 
                this.defaultBGColor = bgColor;
                // Storing the new brush before ResetColor makes the reset show it straight away.
                this.ResetColor();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    KeyText.Foreground = ForegroundColor;
                }));
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }
    }
}
