/*
 * Hosts the key-counter tools: a preview control where the user picks a layout of keys, and a
 * separate borderless, always-on-top window that shows a live KeyCounter. Starting a counter
 * replaces any existing window. The preview's eSwitchLayout event then pushes the chosen keys into
 * the running counter, and saving applies its design and writes the settings. Closing the window
 * stops the counter. Handler errors are logged and recorded with the exception manager instead of
 * being passed on.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MileDor.Bot.Utils;
using MileDor.UserControls.KeyCounter;
using SyriNex;
using SyriNex.WPF;

namespace MileDor.Pages
{
    /// <summary>
    /// Interaction logic for Extras.xaml
    /// </summary>
    public partial class Extras : Page
    {
        /// <summary>
        /// Floating window whose content is the live counter; null until the first start.
        /// </summary>
        private Window                                   _m_xKPSWindow;
        /// <summary>
        /// Same object as the window's content; handlers test it for null to decide whether a
        /// counter is running.
        /// </summary>
        private KeyCounter _m_xKeyCounter;
        private KeyCounterPreview _m_xKeyCounterPreview;

        public Extras()
        {
            try
            {
                InitializeComponent();
                // Builds the preview, wires its layout event and fills the environment panel, all
                // through the page's dispatcher.
                Dispatcher.Invoke(() =>
                                  {
                                      _m_xKeyCounterPreview                =  new KeyCounterPreview();
                                      _m_xKeyCounterPreview.eSwitchLayout += _m_xKeyCounterPreview_eSwitchLayout;
                                      KeyCounterPreviewFrame.Content       =  _m_xKeyCounterPreview;
                                      EnvironmentPanel.FillThreadPanel();
                                  });
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // Construction failures are logged and recorded, then rethrown as a new Exception
                // carrying only the message, so the caller does not get the original type or stack
                // trace.
                throw new Exception(e.Message);
            }
        }

        private void StartKpsCounterButton_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            try
            {
                // Only one counter window is kept, so any previous one is stopped and closed
                // before a new one is made.
                if (_m_xKPSWindow != null)
                {
                    StopKPSTimer();
                    _m_xKPSWindow.Close();
                }
                if (_m_xKeyCounter != null)
                {
                    // Unhooks the old counter so its drag events no longer reach this page once it
                    // is dropped.
                    _m_xKeyCounter.DragClick -= KeyCounter_DragClick;
                    _m_xKeyCounter = null;
                }

                // With WindowStyle.None there is no title bar, so moving the window relies on the
                // counter's DragClick. SizeToContent fits the window to the counter.
                _m_xKPSWindow = new Window
                                {
                                    SizeToContent    = SizeToContent.WidthAndHeight,
                                    ResizeMode       = ResizeMode.NoResize,
                                    WindowStyle      = WindowStyle.None,
                                    Title            = "KeyCounter",
                                    Topmost          = true
                                };
                // Stopping on Closing covers the window being closed by any means, not only by a
                // new start.
                _m_xKPSWindow.Closing += _m_xKPSWindow_Closing;
                _m_xKeyCounter          =  new KeyCounter();
                _m_xKeyCounter.DragClick += KeyCounter_DragClick;
                _m_xKPSWindow.Content   =  _m_xKeyCounter;
                _m_xKPSWindow.Show();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void KeyCounter_DragClick()
        {
            try
            {
                // DragMove throws when the left mouse button is not pressed, as with swapped
                // primary buttons; that case shows a message instead.
                _m_xKPSWindow.DragMove();
            }
            catch
            {
                CryMessagebox.Create("You can not drag the window around if your left mouse button is not your primary button.");
            }
        }

        private void _m_xKPSWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                StopKPSTimer();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Reaches the counter through the window's content rather than _m_xKeyCounter. A null
        /// window or content that is not a KeyCounter throws, and the error is logged.
        /// </summary>
        private void StopKPSTimer()
        {
            try
            {
                ((KeyCounter) _m_xKPSWindow.Content).Stop();
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }

        private void SaveKpsCounterButton_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            try
            {
                // The null-conditional skips the design update when no counter is running; the
                // settings are saved either way.
                _m_xKeyCounter?.Dispatcher.Invoke(() =>
                                                  {
                                                      _m_xKeyCounter.UpdateDesign();
                                                  });
                Globals.m_xConfigHandler.SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Handles the preview's layout change, where aiInfo holds one value per key slot. For
        /// example, [65, 66] sets two buttons and gives entries 0 and 1 the values 65 and 66.
        /// </summary>
        private void _m_xKeyCounterPreview_eSwitchLayout(int[] aiInfo)
        {
            try
            {
                // A layout can only be applied to a running counter, so without one the user is
                // told to start it first.
                if (_m_xKeyCounter == null)
                {
                    MessageBox.Show("Start the keycounter first");
                    return;
                }
                // The count is cast to byte, so a layout must hold at most 255 keys.
                _m_xKeyCounter.SetButtonCount((byte)aiInfo.Count());
                // An empty layout resets the first entry instead of assigning any keys.
                if (aiInfo.Count() == 0)
                {
                    _m_xKeyCounter.axKeyEntrys[0].ResetKey();
                }
                else
                {
                    for (int i = 0; i < aiInfo.Count(); i++)
                    {
                        _m_xKeyCounter.axKeyEntrys[i].SetKey(aiInfo[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }
    }
}
