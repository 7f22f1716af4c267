/*
 * Drives one Animation from a 16 ms System.Timers.Timer. On each tick the handler calls RunUpdate
 * with the current time. It stops the timer and raises AnimationFinished once the animation
 * reports Finished. SetAnimation must come before StartAnimation, and Tag is a free slot for
 * callers.
 */
using System;
using System.Timers;

namespace SyriNex.WPF.Animations
{
    internal class AnimationHandler
    {
        private Animation m_xAnimation;

        private object AnimationLockObject = new object();

        private System.Timers.Timer m_xTimer = new System.Timers.Timer(16) { Enabled = false };

        internal object Tag { get; set; }

        internal event Action<AnimationHandler> AnimationFinished = (d) => { };

        internal AnimationHandler()
        {
            m_xTimer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Timer ticks arrive on a thread-pool thread, so RunUpdate and the animation's own Update
        /// run off the UI thread.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_xAnimation == null)
            {
                m_xTimer.Stop();
                return;
            }
            m_xAnimation.RunUpdate(DateTime.Now);
            if (m_xAnimation.AnimationState == EAnimationState.Finished)
            {
                m_xTimer.Stop();
                AnimationFinished(this);
            }
        }

        internal void SetAnimation(Animation xAnimation)
        {
            lock (AnimationLockObject)
            {
                m_xAnimation = xAnimation;
            }
        }

        internal void StartAnimation()
        {
            m_xAnimation.Start();
            m_xTimer.Start();
        }

        internal void StopAnimation()
        {
            m_xTimer.Stop();
            m_xAnimation.Stop();
        }
    }
}
