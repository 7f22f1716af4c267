/*
 * Keeps one list of text entries per enum key in a dictionary, with every access guarded by a
 * single shared lock. A key must be registered with AddLog before Log can append to it. GetLog
 * returns the live list, so callers that read it while other threads log should hold the object
 * returned by GetLock.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SyriNex.Core
{
    public class MemoryLogHandler<T> where T : Enum
    {
        public event EventHandler<string> LogChanged = null;

        public bool LogTime { get { return _LogTime; } set { _LogTime = value; } }
        /// <summary>
        /// When true, Log puts a timestamp in front of each entry, and new handlers start with this
        /// on.
        /// </summary>
        bool _LogTime = true;

        private Dictionary<T, List<String>> dicLogs = new Dictionary<T, List<string>>();
        private Object LogsLockObject = new object();

        public MemoryLogHandler()
        {

        }

        /// <summary>
        /// Returns the same object that every method here locks on. A caller can lock it while
        /// reading a list from GetLog, which holds back any Log call until the caller is done.
        /// </summary>
        public object GetLock()
        {
            return LogsLockObject;
        }


        public void AddLog(T LogID)
        {
            try
            {
                lock (LogsLockObject)
                {
                    if (dicLogs.ContainsKey(LogID))
                    {
                        // A repeated key is ignored, so an existing log keeps its entries.
                        return;
                    }

                    dicLogs[LogID] = new List<string>();
                }
            }
            catch (Exception ex)
            {
                // The path is joined by plain concatenation, so LibExecutivePath must already end
                // with a directory separator.
                System.IO.File.AppendAllText(LibProperties.LibExecutivePath + "SyriNexCrashReport.txt", ex.ToString(), Encoding.UTF8);
                LibTools.ExceptionManager.AddException(ex);
                throw new Exception(string.Format("Could not add the given log {0}", LogID), ex);
            }

        }

        public List<string> GetLog(T LogID)
        {
            try
            {
                lock (LogsLockObject)
                {
                    if (!dicLogs.ContainsKey(LogID))
                    {
                        // An unknown key gives null rather than an exception.
                        return null;
                    }

                    // This is the stored list itself, so later Log calls change what the caller
                    // holds.
                    return dicLogs[LogID];
                }
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllText(LibProperties.LibExecutivePath + "SyriNexCrashReport.txt", ex.ToString(), Encoding.UTF8);
                LibTools.ExceptionManager.AddException(ex);
                throw new Exception(string.Format("Could not add the given log {0}", LogID), ex);
            }

        }

        public bool HasLog(T LogID)
        {
            try
            {
                lock (LogsLockObject)
                {
                    if (dicLogs.ContainsKey(LogID))
                    {
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllText(LibProperties.LibExecutivePath + "SyriNexCrashReport.txt", ex.ToString(), Encoding.UTF8);
                LibTools.ExceptionManager.AddException(ex);
                throw new Exception(string.Format("Could not add the given log {0}", LogID), ex);
            }
        }

        public void Log(T LogID, String sToLog)
        {
            try
            {
                lock (LogsLockObject)
                {
                    // An unregistered key makes the indexer throw, and that exception is wrapped
                    // below. With LogTime on, an entry has the form "[yyyy-MM-dd HH:mm:ss:ffff] -
                    // text", using local time and four fractional-second digits after a colon.
                    dicLogs[LogID].Add(_LogTime ? "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff") + "] - " + sToLog : sToLog);
                }
                LogChanged?.Invoke(this, LogID.ToString());
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllText(LibProperties.LibExecutivePath + "SyriNexCrashReport.txt", ex.ToString(), Encoding.UTF8);
                LibTools.ExceptionManager.AddException(ex);
                throw (new Exception("Could not add log entry to log " + LogID.ToString(), ex));
            }
        }
    }
}
