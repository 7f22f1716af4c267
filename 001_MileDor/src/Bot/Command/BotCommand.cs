/*
 * Base for chat commands: SetupParams stores the lower-cased sender and passes the split message
 * to the subclass, OnCheck decides whether to run, and Execute acts. An optional cooldown is a
 * System.Timers.Timer whose Elapsed handler stops it and sets bEnabled back to true.
 */
using System;
using System.Reflection;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MileDor.Bot.Command {
    abstract class BotCommand {
        internal string sCommandName { get; private set; }
        internal Timer m_xEnableTimer;
        internal bool bAlwaysRun { get; private set; }
        private int m_iCD;

        protected string m_sUserId;

        internal abstract bool Execute();
        protected abstract void OnSetupParams(string[] parameters);
        internal abstract bool OnCheck();

        internal int iCD {
            set {
                try {
                    m_iCD = value;
                    if (m_xEnableTimer == null) {
                        m_xEnableTimer = new Timer { Enabled = false };
                        m_xEnableTimer.Elapsed += M_xEnableTimer_Elapsed;
                    }
                    // Converts seconds to milliseconds, so 30 becomes 30000. A value of zero or
                    // less makes Interval throw, and the catch below logs it.
                    m_xEnableTimer.Interval = value * 1000;
                }
                catch (Exception e) {
                    Globals.m_xLogHandler.LogError(e.ToString());
                    Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                }
            }
        }

        internal bool bEnabled = true;

        protected BotCommand(string sCommandName)
            : this(sCommandName, 0, false) { }

        protected BotCommand(string sCommandName, int iCooldown)
            : this(sCommandName, iCooldown, false) { }

        protected BotCommand(string sCommandName, int iCooldown, bool bAlwaysRun) {
            this.sCommandName = sCommandName;
            this.bAlwaysRun = bAlwaysRun;
            // A zero cooldown creates no timer, so subclasses check m_xEnableTimer for null before
            // disabling themselves.
            if (iCooldown != 0) {
                m_xEnableTimer = new Timer {Enabled = false, Interval = (iCooldown * 1000)};
                m_xEnableTimer.Elapsed += M_xEnableTimer_Elapsed;
            }
        }

        internal void SetupParams(string userId, string[] parameters) {
            m_sUserId = userId.ToLower();
            OnSetupParams(parameters);
        }

        /// <summary>
        /// Stopping here makes the timer fire once per Start. The handler runs on a thread-pool
        /// thread.
        /// </summary>
        protected void M_xEnableTimer_Elapsed(object sender, ElapsedEventArgs e) {
            m_xEnableTimer?.Stop();
            bEnabled = true;
        }
    }
}
