/*
 * Runs a time-based animation whose progress is worked out from an end timestamp rather than by
 * counting ticks. Start fixes the end time at now plus the length. Pause and Resume move that end
 * time later by the time spent paused. An outside caller drives RunUpdate with the current time,
 * and it only works while the state is Started. All state changes and updates share one lock, so
 * they can come from different threads.
 */
using System;

namespace SyriNex.WPF.Animations
{
    public abstract class Animation
    {
        private DateTime m_xEndTimeStamp;

        /// <summary>
        /// Length in milliseconds; it is the divisor for Progress.
        /// </summary>
        private int m_iAnimationLength;

        private EAnimationState m_eState;

        private DateTime m_xPauseTimeStamp;

        public EAnimationState AnimationState
        {
            get { return m_eState; }
        }

        private object LockObject = new object();

        public double Progress { get; private set; }

        public Animation(int iLength)
        {
            m_iAnimationLength = iLength;
        }

        public void Start()
        {
            lock (LockObject)
            {
                // Only a Started or Paused animation ignores Start; a Stopped or Finished one gets
                // a fresh end time and plays again from zero.
                if (m_eState == EAnimationState.Started || m_eState == EAnimationState.Paused)
                    return;
                m_eState = EAnimationState.Started;
                m_xEndTimeStamp = DateTime.Now.AddMilliseconds(m_iAnimationLength);
            }
        }

        public void Pause()
        {
            lock (LockObject)
            {
                if (m_eState != EAnimationState.Paused)
                    m_xPauseTimeStamp = DateTime.Now;
                m_eState = EAnimationState.Paused;
            }
        }

        public void Resume()
        {
            lock (LockObject)
            {
                if (m_eState == EAnimationState.Paused)
                    m_xEndTimeStamp = m_xEndTimeStamp + (DateTime.Now - m_xPauseTimeStamp);
                m_eState = EAnimationState.Started;
            }
        }

        public void Stop()
        {
            lock (LockObject)
                m_eState = EAnimationState.Stopped;
        }

        internal void RunUpdate(DateTime xTimestamp)
        {
            lock (LockObject)
            {
                if (m_eState != EAnimationState.Started)
                    return;

                CalcCurrentProcess(xTimestamp);

                Update();

                // Finishing stops further updates, but Update has already run once with Progress
                // at 1.
                if (Progress >= 1d)
                    m_eState = EAnimationState.Finished;
            }
        }

        private void CalcCurrentProcess(DateTime xTimestamp)
        {
            // For example, with a length of 1000 and 250 ms left, Progress = 1 - 250/1000 = 0.75.
            // A timestamp at or past the end clamps to exactly 1.
            TimeSpan xDifference = m_xEndTimeStamp - xTimestamp;
            if (xDifference.TotalMilliseconds <= 0)
            {
                Progress = 1;
                return;
            }
            Progress = 1 - (xDifference.TotalMilliseconds / m_iAnimationLength);
        }

        public abstract void Update();

    }
}
