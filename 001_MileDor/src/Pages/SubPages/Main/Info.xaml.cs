/*
 * Shows how long the obs64 process has been running as a day, hour, minute and second count. The
 * count is driven by a System.Timers timer that keeps polling on the thread pool. When no single
 * obs64 process is tracked, the timer looks for one every 5 seconds. Once one is found, it updates
 * the elapsed time every second. Text updates are sent to the UI thread through _UpdateTime.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MileDor.Pages.SubPages.Main
{
    public partial class Info : Page
    {
        private Process m_xObsProcess = null;
        /// <summary>
        /// The timer starts with a 1-second interval. If no OBS process is found, _StartStreamTimer
        /// changes it to 5 seconds.
        /// </summary>
        private Timer m_xTimer = new Timer() { Interval = 1000 };
        public Info()
        {
            try
            {
                InitializeComponent();
                
                m_xTimer.Elapsed += _xTimer_Tick;
                m_xTimer.Start();
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                // The exception is recorded and then rethrown as a new Exception that carries the
                // original text, so construction of the page fails.
                throw new Exception(e.ToString());
            }
        }

        private bool _StartStreamTimer()
        {
            try
            {
                var axObsProcesses = Process.GetProcessesByName("obs64");
                // A process is tracked only when exactly one obs64 process exists. With none, or
                // with several, the method takes the 5-second polling path.
                if (axObsProcesses.Count() == 1)
                {
                    m_xObsProcess = axObsProcesses[0];

                    // The timer is stopped and restarted so the new interval applies from now on.
                    m_xTimer.Stop();
                    m_xTimer.Interval = 1000;
                    m_xTimer.Start();
                    return true;
                }
                m_xTimer.Stop();
                m_xTimer.Interval = 5000;
                m_xTimer.Start();
                return false;
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw new Exception(e.ToString());
            }
        }


        private void _xTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // A tracked process that has exited is treated the same as none, so the search
                // starts again.
                if (m_xObsProcess == null || (m_xObsProcess != null && m_xObsProcess.HasExited))
                {
                    ((Timer)sender).Stop();
                    if (!_StartStreamTimer())
                    {
                        // No process was found, and _StartStreamTimer has already restarted the
                        // timer at 5 seconds, so this tick shows nothing.
                        return;
                    }
                }

                // Elapsed time is now minus the process start time. For example, 90061 seconds
                // gives "1d 1h 1m 1s".
                var xTimeStamp = DateTime.Now - (m_xObsProcess != null ? m_xObsProcess.StartTime : DateTime.Now);
                _UpdateTime(string.Format("{0}d {1}h {2}m {3}s", xTimeStamp.Days, xTimeStamp.Hours, xTimeStamp.Minutes, xTimeStamp.Seconds));
            }
            catch (Exception ex)
            {
                // A Win32Exception is not recorded, but it still stops the timer and clears the
                // text like any other exception. The timer is not restarted from here.
                if (!(ex is Win32Exception))
                {
                    Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                }
                ((Timer)sender).Stop();
                _UpdateTime("");
            }
        }
        private void _UpdateTime(string sTime)
        {
            try
            {
                // Elapsed handlers run on a thread-pool thread, so the call is queued to the UI
                // Dispatcher at Loaded priority and the method runs again there with the same
                // text.
                if (!this.StreamTimeText.Dispatcher.CheckAccess())
                {
                    this.StreamTimeText.Dispatcher.BeginInvoke(new Bot.Utils.EventHandler.StringEvent(_UpdateTime), DispatcherPriority.Loaded, sTime);
                    return;
                }

                StreamTimeText.Text = sTime;
                return;
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
            }
        }
    }
}
