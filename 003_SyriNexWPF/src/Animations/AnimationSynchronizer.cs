/*
 * Drives a shared set of Animation objects from one DispatcherTimer. Each tick updates every
 * registered animation with the same timestamp and drops those that report Finished.
 * SetUpdateInterval must run before Start, because Start throws while no timer exists. With
 * AutoStartStop set, adding an animation starts both it and the timer, and a tick that empties the
 * list stops the timer. Separate locks guard the list and the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace SyriNex.WPF.Animations {
    public class AnimationSynchronizer {
        private List<Animation> m_lxAnimations = new List<Animation>();

        private object ListLockObject = new object();
        private object DispatcherLockObject = new object();
        private DispatcherTimer m_xDispatchTimer;

        public bool IsRunning { get { lock (DispatcherLockObject) { return m_xDispatchTimer != null && m_xDispatchTimer.IsEnabled; } } }


        public bool AutoStartStop { get; set; }

        public void AddAnimation(Animation xAnimation) {
            lock (ListLockObject) {
                m_lxAnimations.Add(xAnimation);

                if (AutoStartStop) {
                    xAnimation.Start();
                    // If no interval was set yet, this throws after the animation has already been
                    // added and started.
                    Start();
                }
            }
        }

        public void Start() {
            lock (DispatcherLockObject) {
                if (m_xDispatchTimer != null && m_xDispatchTimer.IsEnabled) {
                    return;
                } else if (m_xDispatchTimer != null && !m_xDispatchTimer.IsEnabled) {
                    m_xDispatchTimer.Start();
                } else {
                    throw new Exception("Interval is not set");
                }
            }
        }
        public void Stop() {
            lock (DispatcherLockObject) {
                if (m_xDispatchTimer != null) {
                    m_xDispatchTimer.Stop();
                }
            }
        }
        public void SetUpdateInterval(int iInterval) {
            lock (DispatcherLockObject) {
                if (m_xDispatchTimer != null && m_xDispatchTimer.IsEnabled) {
                    m_xDispatchTimer.Stop();
                }
                // The old timer is stopped and replaced by a new one created disabled, so a
                // running synchronizer stays stopped until Start is called again.
                m_xDispatchTimer = new DispatcherTimer(DispatcherPriority.Render) {
                    Interval = TimeSpan.FromMilliseconds(iInterval),
                    IsEnabled = false
                };
                m_xDispatchTimer.Tick += DispatchTimer_Tick;
            }
        }

        private void DispatchTimer_Tick(object sender, EventArgs e) {
            lock (ListLockObject) {
                DateTime xTime = DateTime.Now;

                // Walking backwards lets RemoveAt(i) drop a finished animation without shifting
                // entries still to be visited.
                for (int i = m_lxAnimations.Count - 1; i >= 0; i--) {
                    m_lxAnimations[i].RunUpdate(xTime);
                    if (m_lxAnimations[i].AnimationState == EAnimationState.Finished) {
                        m_lxAnimations.RemoveAt(i);
                    }
                }

                if (AutoStartStop) {
                    lock (DispatcherLockObject) {
                        // The list lock is already held here; Stop takes the timer lock again,
                        // which the same thread may re-enter.
                        if (m_lxAnimations.Count == 0) {
                            Stop();
                        }
                    }
                }

            }
        }
    }
}
