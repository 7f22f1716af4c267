/*
 * Holds one custom chat command, stored as JSON, that posts its description text to chat through
 * the shared IRC bot. Respond answers a user or whispers to them and counts the use in the live
 * statistics. A timer-type command instead reposts its text each time its timer elapses. Dispose
 * releases that timer.
 */
using Newtonsoft.Json;
using System;
using System.Security;


namespace MileDor.Bot.Command
{
    [JsonObject]
    class Command : IDisposable
    {
        #region --- Global Attributes ---
        /// <summary>
        /// Stays null until StartTimer runs.
        /// </summary>
        private System.Timers.Timer timer;

        [JsonProperty("Type")]
        internal EFeatureType eFeature;

        [JsonProperty("Name")]
        internal String sName;
        [JsonProperty("Description")]
        internal String sDescription;
        [JsonProperty("Interval")]
        internal int iTimerInterval;

        #endregion //Global Attributes

        #region --- Constructor ---
        private Command() { }

        [System.Runtime.Serialization.OnDeserialized]
        private void _OnDeserialized(System.Runtime.Serialization.StreamingContext xContext)
        {
            if(this.eFeature == EFeatureType.Timer)
            {
                StartTimer();
            }
        }

        internal Command(EFeatureType efeature, string sName, string sDescription)
        {
            this.eFeature = efeature;
            this.sName = sName;
            this.sDescription = sDescription;
        }

        /// <summary>
        /// Use this overload for timer commands, since the other constructors leave iTimerInterval
        /// at 0.
        /// </summary>
        internal Command(EFeatureType efeature, string sName, string sDescription, int iTimerInterval)
        {
            this.eFeature = efeature;
            this.sName = sName;
            this.sDescription = sDescription;
            this.iTimerInterval = iTimerInterval;
        }

        ~Command()
        {
            Dispose();
        }
        #endregion //Constructors

        #region --- OnTimer ---
        /// <summary>
        /// The interval is in seconds and must be positive, or the timer throws. Elapsed fires
        /// on a thread-pool thread.
        /// </summary>
        internal void StartTimer()
        {
            this.timer = new System.Timers.Timer
            {
                Interval = this.iTimerInterval * 1000
            };

            this.timer.Elapsed += Timer_Elapsed;

            this.timer.Start();
        }

        /// <summary>
        /// Only works after StartTimer has run, because timer is assigned only there.
        /// </summary>
        internal void StopTimer()
        {
            timer.Stop();
        }
        #endregion //OnTimer

        /// <summary>
        /// Every "{user}" in the text is replaced, so "Hi {user}" for "bob" becomes "Hi bob". Other
        /// feature types send nothing but are still counted.
        /// </summary>
        internal void Respond(string sChatID)
        {
            //correct message
            string sMessage = this.sDescription.Replace("{user}", sChatID);

            switch (this.eFeature)
            {
                case EFeatureType.Respond:
                    {
                        Globals.m_xIrcBot.SendChatMessage(sMessage);
                        break;
                    }
                case EFeatureType.Whisper:
                    {
                        Globals.m_xIrcBot.SendChatMessage("/w " + sChatID + " " + sMessage);
                        break;
                    }
            }

            //statistic
            Globals.m_xBotLiveStatistics.m_iUsedCustomCommands += 1;
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            // Posts the raw text, with no "{user}" substitution and no statistics count.
            Globals.m_xIrcBot.SendChatMessage(this.sDescription);
        }

        /// <summary>
        /// The finalizer also calls this method, and SuppressFinalize keeps it from running twice.
        /// </summary>
        public void Dispose()
        {
            if(this.timer != null)
            {
                this.timer.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
