/*
 * Wraps one SQLite connection to a database file and serializes its operations through a single
 * lock object. The constructor records the path, calls CreateDatabase when no file exists, builds
 * the connection and can open it. OpenConnection sets IsPrepaired from the resulting state. The
 * query helpers run SQL text supplied by the caller and return a reader, a scalar count or a flat
 * list of column values. Most failures are logged to the global log and exception manager, then
 * rethrown wrapped with a short message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using SyriNex.WPF;
using static MileDor.Bot.Utils.EventHandler;
using System.Reflection;

namespace MileDor.Bot.Utils
{
    internal class DatabaseHandler : IDisposable
    {
        private SQLiteConnection m_SQLConnection;

        /// <summary>
        /// True only after OpenConnection saw the connection reach the Open state.
        /// </summary>
        internal bool IsPrepaired { get; private set; }

        private readonly string m_sDatabasePath = "";
        /// <summary>
        /// lock uses this object only as a Monitor target. The OS mutex it wraps is never waited
        /// on, only disposed.
        /// </summary>
        private readonly Mutex xMutex = new Mutex();

        /// <summary>
        ///     Event to subscribe to for logging
        /// </summary>
        internal static event LogEvent Log = (sName, sDescription, eLogStatus) => { };

        /// <summary>
        /// A missing file leads to a CreateDatabase call named after the bot's channel. A null or
        /// whitespace channel name makes that call throw, and so construction fails.
        /// </summary>
        internal DatabaseHandler(string sDatabasePath, bool bConnect = false)
        {
            try
            {
                m_sDatabasePath = sDatabasePath;
                lock (xMutex)
                {
                    if (!File.Exists(sDatabasePath))
                    {
                        CreateDatabase(sDatabasePath, Globals.m_xIrcBot.GetChannel(), false);
                    }
                    // The path is placed into the connection string as given, without quoting.
                    m_SQLConnection = new SQLiteConnection(" Data Source = " + sDatabasePath);
                    if (bConnect)
                    {
                        OpenConnection();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not create DatabaseHandler object", ex);
            }
        }

        internal static void CreateDatabase(string sDatabasePath, string sDatabaseName, bool bOverwrite = false)
        {
            try
            {
                // Rejects null, empty or whitespace names before any file is touched.
                if (string.IsNullOrWhiteSpace(sDatabaseName))
                {
                    throw new Exception("The database name can never be empty. It has to consist of at least 1 character.");
                }
                if (File.Exists(sDatabasePath) & bOverwrite)
                {
                    File.Delete(sDatabasePath);
                }
                else
                {
                    return;
                }

                SQLiteConnection.CreateFile(sDatabasePath);
                SQLiteConnection xConnection = new SQLiteConnection("Server=localhost;Integrated security=SSPI");
                xConnection.Open();
                try
                {
                    // Doubling embedded quotes keeps the name a single quoted identifier, so a"b
                    // becomes "a""b".
                    new SQLiteCommand("create database \"" + sDatabaseName.Replace("\"", "\"\"") + "\"", xConnection).ExecuteNonQuery();
                    _Log("Created " + sDatabaseName + " database in " + Path.GetFileName(sDatabasePath));
                }
                catch
                {
                    _Log("Error executing command to create DB inside " + Path.GetFileName(sDatabasePath));
                    // Logs a short message and then rethrows, so the outer catch still logs the
                    // full exception and wraps it.
                    throw;
                }
                finally
                {
                    // Closes the temporary connection whether the command succeeded or failed.
                    xConnection.Close();
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not create a new database", ex);
            }
        }

        internal void CreateTable(string sTableName)
        {
            lock (xMutex)
            {
                // There is no try/catch here, so SQL errors reach the caller unwrapped. The
                // connection must already be open. Quotes in the name are doubled as in
                // CreateDatabase.
                new SQLiteCommand("create table \"" + sTableName?.Replace("\"", "\"\"") + "\" (name varchar(28), twitchid integer, updated text, score )", m_SQLConnection).ExecuteNonQuery();
            }
        }

        internal bool OpenConnection()
        {
            try
            {
                lock (xMutex)
                {
                    m_SQLConnection.Open();
                    if (m_SQLConnection.State == System.Data.ConnectionState.Open)
                    {
                        IsPrepaired = true;
                        return true;
                    }
                    IsPrepaired = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not open a connection to the given database", ex);
            }
        }

        /// <summary>
        /// The lock covers only starting the command. The returned reader stays tied to the shared
        /// connection, and the caller must read and dispose it.
        /// </summary>
        internal SQLiteDataReader ExecuteCommandQuery(string sCommand)
        {
            try
            {
                lock (xMutex)
                {
                    SQLiteCommand xCommand = m_SQLConnection.CreateCommand();
                    xCommand.CommandText = sCommand;
                    return xCommand.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not execute command", ex);
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns the scalar into an int. A null result (no rows) gives 0, and a
        /// count(*) result of long 5 gives 5. A value beyond int range throws and is wrapped.
        /// </summary>
        internal int GetCount(string sCommand)
        {
            try
            {
                lock (xMutex)
                {
                    DbCommand xCommand = m_SQLConnection.CreateCommand();
                    xCommand.CommandText = sCommand;
                    return Convert.ToInt32(xCommand.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not execute command", ex);
            }
        }

        /// <summary>
        /// Runs whatever SQL text is passed, exactly as ExecuteCommandQuery does.
        /// </summary>
        internal SQLiteDataReader SelectInSelectedTable(string sToSelect)
        {
            try
            {
                lock (xMutex)
                {
                    SQLiteCommand xCommand = m_SQLConnection.CreateCommand();
                    xCommand.CommandText = sToSelect;
                    return xCommand.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not select in selected table", ex);
            }
        }

        /// <summary>
        /// Values are flattened row by row. The names {"name","score"} over two rows give [n1, s1,
        /// n2, s2]. A reader with no columns returns null instead of a list. A database NULL
        /// becomes an empty string, and an unknown column name throws and is wrapped. The reader is
        /// fully consumed.
        /// </summary>
        internal List<string> ReadReader(SQLiteDataReader xReader, string[] asName)
        {
            try
            {
                lock (xMutex)
                {
                    if (xReader.FieldCount == 0)
                    {
                        return null;
                    }
                    List<string> lsResult = new List<string>();
                    while (xReader.Read())
                    {
                        foreach (string sName in asName)
                        {
                            lsResult.Add(xReader[sName].ToString());
                        }
                    }
                    return lsResult;
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not read the table in the DB", ex);
            }
        }

        /// <summary>
        /// Only copies the path into the config object in memory. It does not call SaveSettings.
        /// </summary>
        internal void SaveDatabasePath()
        {
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_sDatabasePath = m_sDatabasePath;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not save the database path", ex);
            }
        }

        /// <summary>
        /// Every message goes out under the fixed name "DB Info". The no-op default handler lets
        /// this run with no subscribers.
        /// </summary>
        private static void _Log(string sInfo, ELogStatus eLogStatus = ELogStatus.DEFAULT)
        {
            Log("DB Info", sInfo, eLogStatus);
        }

        /// <summary>
        /// Disposes the connection, which also closes any open connection, and then the lock
        /// object.
        /// </summary>
        public void Dispose()
        {
            m_SQLConnection.Dispose();
            xMutex.Dispose();
        }
    }
}
