/*
 * The key counter window's content: one entry a key, polled every 10 ms. Each new press counts
 * towards the total and, for one second, towards the keys per second. Its colours come from the
 * config's KeyCounterDesignSettings; pressing the left mouse button on it raises DragClick so the
 * window that holds it can be moved.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MileDor.Bot.Utils.EventHandler;

namespace MileDor.UserControls.KeyCounter
{
    /// <summary>
    /// Interaction logic for KeyCounter.xaml
    /// </summary>
    public partial class KeyCounter : UserControl
    {
        internal event EmptyEvent DragClick;

        /// <summary>
        /// Starts as an empty array so a tick never meets null. SetButtonCount replaces the whole
        /// array rather than editing it, and the timer loops over whatever array it finds.
        /// </summary>
        internal KeyCounterEntry[] axKeyEntrys = new KeyCounterEntry[0];

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap. The
        /// lock in _Timer_Elapsed keeps them one at a time, and text changes go through the
        /// Dispatcher.
        /// </summary>
        private readonly Timer m_xTimer = new Timer(10);
        /// <summary>
        /// Holds one timestamp for each press in the last second, so its count is the keys per
        /// second. It also serves as the lock object that guards the counters and the entry array.
        /// </summary>
        private readonly Queue<DateTime> m_lxPresses = new Queue<DateTime>();
        private ulong m_iTotal;
        /// <summary>
        /// Starts at -1, which a count can never be, so the first tick always writes the text. For
        /// example, with no presses the first tick shows "KPS: 0" and "Total: 0".
        /// </summary>
        private int m_iShownKps = -1;
        private ulong m_iShownTotal;

        public KeyCounter()
        {
            try
            {
                InitializeComponent();
                // Entries are built before UpdateDesign colours them, and the timer starts last,
                // so the first tick already sees them.
                SetButtonCount(2);
                UpdateDesign();

                m_xTimer.Elapsed += _Timer_Elapsed;
                m_xTimer.Start();
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // Only the text of the error is passed on, so callers lose its original type.
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// Replaces the keys by iCount empty ones, at least one.
        /// </summary>
        internal void SetButtonCount(byte iCount)
        {
            KeyCounterDesignSettings xDesign = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings;
            // A count of 0 still gives one entry.
            KeyCounterEntry[] axEntrys = new KeyCounterEntry[Math.Max((int)iCount, 1)];

            KeyStackpanel.Children.Clear();
            for (int i = 0; i < axEntrys.Length; i++)
            {
                axEntrys[i] = new KeyCounterEntry(xDesign.m_KeyBGColor, xDesign.m_KeyForeground) { Width = 50, Height = 50, Margin = new Thickness(2) };
                KeyStackpanel.Children.Add(axEntrys[i]);
            }

            lock (m_lxPresses)
            {
                // The swap happens under the timer's lock, so no tick runs while the array is
                // being replaced.
                axKeyEntrys = axEntrys;
            }
        }

        /// <summary>
        /// Paints the counter in the colours of the config.
        /// </summary>
        internal void UpdateDesign()
        {
            KeyCounterDesignSettings xDesign = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings;

            MainGrid.Background = xDesign.m_WrapPanelBGColor;
            InfoGrid.Background = xDesign.m_InfoBGColor;
            KpsTextBlock.Foreground = xDesign.m_KpsForeground;
            TotalTextBlock.Foreground = xDesign.m_TotalForeground;
            foreach (KeyCounterEntry xEntry in axKeyEntrys)
            {
                xEntry.SetColor(xDesign.m_KeyForeground, xDesign.m_KeyBGColor);
            }
        }

        internal void Stop()
        {
            m_xTimer.Stop();
        }

        private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (m_lxPresses)
                {
                    // Every press found in this tick gets the same time, so they all leave the
                    // queue on the same later tick.
                    DateTime xNow = DateTime.Now;
                    foreach (KeyCounterEntry xEntry in axKeyEntrys)
                    {
                        if (xEntry.Process() == 1)
                        {
                            m_iTotal++;
                            m_lxPresses.Enqueue(xNow);
                        }
                    }

                    // Removes presses that are one second or older. A press at t=0 s is counted up
                    // to the tick at t=0.99 s and dropped at the tick at t=1.0 s.
                    while (m_lxPresses.Count > 0 && xNow - m_lxPresses.Peek() >= TimeSpan.FromSeconds(1))
                    {
                        m_lxPresses.Dequeue();
                    }

                    int iKps = m_lxPresses.Count;
                    // These are copied into locals so the queued lambda shows this tick's numbers,
                    // not values from a later tick.
                    ulong iTotal = m_iTotal;
                    // The UI is only touched when something changed, instead of up to 100 posts a
                    // second.
                    if (iKps != m_iShownKps || iTotal != m_iShownTotal)
                    {
                        m_iShownKps = iKps;
                        m_iShownTotal = iTotal;
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            KpsTextBlock.Text = "KPS: " + iKps;
                            TotalTextBlock.Text = "Total: " + iTotal;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // The timer is stopped on the first failure so the same error is not logged again
                // every 10 ms.
                m_xTimer.Stop();
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void MainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragClick?.Invoke();
        }
    }
}
