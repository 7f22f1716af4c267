/*
 * Opens a TCP connection to a chat server and logs in with a token and nickname. Callers can then
 * join one channel, send raw lines or chat lines, and read incoming lines one at a time. The
 * reader and writer share one network stream, and each is also used as its own lock, so sends are
 * serialized with other sends and reads with other reads. Every line sent or received goes to the
 * network log with a timestamp. TryConnection builds a client from stored profile details and
 * pings the server to check that the login works.
 */
using MileDor.Bot.Utils.Info;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;

namespace MileDor.Bot.Utils
{
    internal class IrcClient : IDisposable
    {
        private readonly string sUserName;
        /// <summary>
        /// Null until JoinRoom runs; SendChatMessage addresses every chat line to this channel.
        /// </summary>
        private string sChannel;

        private TcpClient tcpClient;
        /// <summary>
        /// The reader and writer wrap the same network stream, and each object doubles as the lock
        /// for its direction.
        /// </summary>
        private StreamReader inputStream;
        private StreamWriter outputStream;

        internal IrcClient(string sIP, int iPort, string sProfilName, string sOauth)
        {
            sUserName = sProfilName;

            try
            {
                tcpClient = new TcpClient(sIP, iPort);
                inputStream = new StreamReader(tcpClient.GetStream());
                outputStream = new StreamWriter(tcpClient.GetStream());

                // After 10000 ms without data, a read fails with an IOException, which ReadMessage
                // turns into an empty string.
                inputStream.BaseStream.ReadTimeout = 10000;

                // The three login lines are buffered and flushed together, so the server receives
                // Pass, NICK and USER in this order.
                outputStream.WriteLine("Pass " + sOauth);
                outputStream.WriteLine("NICK " + sProfilName);
                outputStream.WriteLine("USER " + sProfilName);

                outputStream.Flush();
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                Globals.m_xLogHandler.LogError(e.ToString());
                throw;
            }
        }

        ~IrcClient()
        {
            Dispose();
        }

        internal void JoinRoom(string channel)
        {
            try
            {
                // Holding the writer lock keeps the JOIN line from interleaving with a concurrent
                // SendIrcMessage.
                lock (outputStream)
                {
                    sChannel = channel;
                    outputStream.WriteLine("JOIN #" + channel);
                    outputStream.Flush();
                }
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        internal void SendIrcMessage(string message)
        {
            try
            {
                lock (outputStream)
                {
                    outputStream.WriteLine(message);
                    outputStream.Flush();
                    // This is logged only after the flush succeeds, so a failed write is never
                    // logged as sent.
                    Globals.m_xLogHandler.NetLog(DateTime.Now.ToString() + " [SEND] - " + message);
                }
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        internal void SendChatMessage(string message)
        {
            try
            {
                SendIrcMessage(":" + sUserName + "!" + sUserName + "@" + sUserName + ".tmi.twitch.tv" + " PRIVMSG #" + sChannel + " :" + message);
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        internal string ReadMessage()
        {
            try
            {
                lock (inputStream)
                {
                    string rawMessageData = inputStream.ReadLine();

                    // Null means the server closed the stream; callers get an empty string
                    // instead, which matches no command.
                    if (rawMessageData == null)
                    {
                        Globals.m_xLogHandler.NetLog(DateTime.Now.ToString() + " [RECEIVE ERROR] - RECEIVED NULL");
                        return "";
                    }

                    Globals.m_xLogHandler.NetLog(DateTime.Now.ToString() + " [RECEIVED] - " + rawMessageData);

                    return rawMessageData;
                }
            }
            catch (Exception e)
            {
                // A timed-out or broken socket also yields an empty string rather than an
                // exception, so polling loops keep running.
                if (e is IOException && ((IOException)e).InnerException is SocketException)
                {
                    return "";
                }

                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        internal string GetChannel()
        {
            try
            {
                return sChannel;
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        internal string GetUserName()
        {
            try
            {
                return sUserName;
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        internal void Release()
        {
            try
            {
                if (tcpClient != null)
                {
                    // Each object is closed under its own lock, so this waits for any read or send
                    // already in progress on that direction.
                    lock (tcpClient)
                    {
                        tcpClient.Close();
                    }
                }
                if (inputStream != null)
                {
                    lock (inputStream)
                    {
                        inputStream.Close();
                    }
                }
                if (outputStream != null)
                {
                    lock (outputStream)
                    {
                        outputStream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        internal static bool TryConnection(Profil xProfil)
        {
            try
            {
                using (IrcClient irc = new IrcClient(xProfil.sIP, xProfil.iPort, xProfil.sBotName, xProfil.sOAuth))
                {
                irc.SendIrcMessage("PING :tmi.twitch.tv");
                // iLoop runs from 0 to 50, so at most 51 lines are read; with the 10 second
                // timeout, a silent server can hold this for several minutes.
                int iLoop = 0;
                do
                {
                    string rawMessageData = irc.ReadMessage();
                    // Authentication failure is checked first, so a line holding both texts counts
                    // as a failure.
                    if (rawMessageData.Contains("authentication failed"))
                    {
                        return false;
                    }
                    else if (rawMessageData.Contains("PONG"))
                    {
                        return true;
                    }
                    iLoop++;
                } while (iLoop <= 50);

                return false;
                }
            }
            catch (Exception e)
            {
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                throw;
            }
        }

        public void Dispose()
        {
            // Each object is disposed only if it was created; suppressing finalization keeps the
            // finalizer from running this again.
            tcpClient?.Dispose();
            inputStream?.Dispose();
            outputStream?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
