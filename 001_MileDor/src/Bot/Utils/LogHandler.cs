/*
 * Buffers three kinds of log lines in memory, and a background loop appends them to their files
 * every five seconds. The constructor stores the paths, deletes any existing files at them, then
 * starts _WriteLoop on the thread pool. NetLog, TwitchAPILog and LogError only add a timestamped
 * line to their list under that list's lock. The loop takes the same lock to write the list out
 * and clear it. Failures are written to CrashReport.txt under the bot path and passed to the
 * global exception manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MileDor.Bot.Utils
{
    class LogHandler
    {
        /// <summary>
        /// Set by _WriteLoop when it starts. Setting it to false ends the loop after its current
        /// five-second wait.
        /// </summary>
        internal bool IsRunning;

        readonly private string NetLogPath = "";
        readonly private string TwitchAPILogPath = "";
        readonly private string ErrorLogPath = "";

        List<string> lsNetLog = new List<string>();
        List<string> lsTwitchAPILog = new List<string>();
        List<string> lsErrorLog = new List<string>();

        internal LogHandler(string sNetLogPath, string sTwitchAPILogPath, string sErrorLogPath)
        {
            try
            {
                //müssen dateien leeren
                NetLogPath = sNetLogPath;
                TwitchAPILogPath = sTwitchAPILogPath;
                ErrorLogPath = sErrorLogPath;

                // Deleting first means each run starts with fresh log files instead of appending
                // to the previous run's output.
                if (File.Exists(sNetLogPath)) { File.Delete(sNetLogPath); }
                if (File.Exists(sTwitchAPILogPath)) { File.Delete(sTwitchAPILogPath); }
                if (File.Exists(sErrorLogPath)) { File.Delete(sErrorLogPath); }

                // Not awaited: the constructor returns at once while the loop keeps running in the
                // background.
                Task.Run(() => _WriteLoop());
            }
            catch (Exception xEx)
            {
                File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", xEx.ToString(), Encoding.UTF8);
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), xEx);
                // Rethrows after recording the failure. If the failure happened before the
                // Task.Run line, no write loop is started.
                throw;
            }
        }

        void _WriteLoop()
        {
            try
            {
                // Keeps a second call on the same instance from starting another loop.
                if (IsRunning)
                    return;
                        
                IsRunning = true;

                while(IsRunning)
                {
                    try
                    {
                    lock (lsNetLog)
                    {
                        if (lsNetLog.Count() > 0)
                        {
                            // If AppendAllLines throws, Clear is skipped, so the buffered lines
                            // stay in the list and are tried again on the next pass.
                            File.AppendAllLines(NetLogPath, lsNetLog, Encoding.UTF8);
                            lsNetLog.Clear();
                        }
                    }

                    lock (lsTwitchAPILog)
                    {
                        if (lsTwitchAPILog.Count() > 0)
                        {
                            File.AppendAllLines(TwitchAPILogPath, lsTwitchAPILog, Encoding.UTF8);
                            lsTwitchAPILog.Clear();
                        }
                    }

                    lock (lsErrorLog)
                    {
                        if (lsErrorLog.Count() > 0)
                        {
                            File.AppendAllLines(ErrorLogPath, lsErrorLog, Encoding.UTF8);
                            lsErrorLog.Clear();
                        }
                    }
                    }
                    catch (Exception xEx)
                    {
                        File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", xEx.ToString(), Encoding.UTF8);
                        Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), xEx);
                    }

                    // Blocks this pool thread for five seconds between passes, so a buffered line
                    // can wait about that long before reaching disk.
                    Task.Delay(5000).Wait();
                }
            }
            catch (Exception xEx)
            {
                File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", xEx.ToString(), Encoding.UTF8);
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), xEx);
            }
        }

        internal void TwitchAPILog(string sToLog)
        {
            try
            {
                lock(lsTwitchAPILog)
                    lsTwitchAPILog.Add(DateTime.Now.ToShortTimeString() + " - " + sToLog);
            }
            catch (Exception xEx)
            {
                File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", xEx.ToString(), Encoding.UTF8);
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), xEx);
                // Wraps and rethrows after recording, so the caller learns that the line was not
                // buffered.
                throw new Exception("Could not add log entry to network log " + sToLog, xEx);
            }
        }

        internal void NetLog(string sToLog)
        {
            try
            {
                lock (lsNetLog)
                    lsNetLog.Add(DateTime.Now.ToShortTimeString() + " - " + sToLog);
            }
            catch (Exception xEx)
            {
                File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", xEx.ToString(), Encoding.UTF8);
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), xEx);
                throw new Exception("Could not add log entry to network log " +sToLog, xEx);
            }
        }

        internal void LogError(string sData)
        {
            try
            {
                lock (lsErrorLog)
                    lsErrorLog.Add(DateTime.Now.ToShortTimeString() + " - " + sData);
            }
            catch (Exception xEx)
            {
                File.AppendAllText(Globals.m_sBotPath + "CrashReport.txt", xEx.ToString(), Encoding.UTF8);
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), xEx);
                throw new Exception("Could not add log entry to network log " + sData, xEx);
            }
        }
    }
}
