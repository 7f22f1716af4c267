/*
 * Connects to an update server over IPv4 TCP, exchanges length-prefixed UTF-8 messages, and
 * receives a batch of files into the updater folder. Connect must run first, because _Connect
 * creates the socket and the shared NetworkStream that every send and receive method uses.
 * RunUpdate waits for the socket, then _RecieveUpdate reads a file count. For each file it reads a
 * name, an Int64 size and the raw bytes, writes them under UpdaterProperties.m_sUpdaterPath and
 * replies "ok". Progress goes to a dynamic log entry and to the total progress bar through
 * Dispatcher.Invoke, and the stream and socket are closed when the batch ends.
 */
using SyriNex.Core;
using Microsoft.Win32;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace UpdaterWPF
{
    internal class Client
    {
        /// <summary>
        /// Created as IPv4-only in _Connect and null until the first Connect, which IsConnected
        /// relies on.
        /// </summary>
        private TcpClient xTcpClientV4;
        /// <summary>
        /// Assigned only when the connection succeeds, so sending before a successful Connect
        /// dereferences null.
        /// </summary>
        private NetworkStream xNetworkStream;
        /// <summary>
        /// Bound at runtime: it must expose Dispatcher and AddEntry(string), and the returned entry
        /// needs Dispatcher, TaskInfoText, Value and Maximum, or a runtime binder exception is
        /// thrown.
        /// </summary>
        private dynamic m_Log;
        private ProgressBar m_xTotalProgressbar;
        private TextBlock m_xTotalTextBlock;

        /// <summary>
        /// Starting with an empty handler lets the code invoke the event with no subscribers and no
        /// null check.
        /// </summary>
        internal event Action<string> Log = (e) => { };
        /// <summary>
        /// Receives the byte count of each chunk read, not a running total.
        /// </summary>
        internal event Action<int> Progress = (e) => { };

        internal Client(object xLog, ProgressBar xTotalProgressbar, TextBlock xTotalTextBlock)
        {
            m_Log = xLog;
            m_xTotalProgressbar = xTotalProgressbar;
            m_xTotalTextBlock = xTotalTextBlock;
        }
        internal bool IsConnected
        {
            get
            {
                if (xTcpClientV4 == null)
                {
                    return false;
                }
                return xTcpClientV4.Connected;
            }
        }

        /// <summary>
        /// Delegates to _Connect and lets its exceptions propagate unchanged.
        /// </summary>
        internal void Connect(string sIP, int iPort, double dTimeout)
        {
            try
            {
                _Connect(sIP, iPort, dTimeout);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Closes and disposes the client if one exists; the field keeps the disposed reference.
        /// </summary>
        internal void Close()
        {
            try { 
                if(xTcpClientV4 != null)
                {
                    xTcpClientV4.Close();
                    xTcpClientV4.Dispose();
                }
            }
            catch
            {
                throw;
            }
        }
        private void _Connect(string sIP, int iPort, double dTimeout)
        {
            try
            {
                xTcpClientV4 = new TcpClient(AddressFamily.InterNetwork);
                // Accepts a host name or a literal address, and only the first resolved address is
                // tried.
                System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses(sIP);
                if (addresses.Length == 0)
                {
                    throw new Exception("Could not find the given ip/dns");
                }

                IAsyncResult xConnectResult = xTcpClientV4.BeginConnect(addresses[0], iPort, null, null);
                // dTimeout is in seconds: with 5, the wait lasts up to 5 s, then a TimedOut
                // SocketException reaches the outer catch.
                if (!xConnectResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(dTimeout)))
                {
                    throw new SocketException((int)SocketError.TimedOut);
                }
                // Rethrows any failure of the asynchronous attempt, such as a refused connection.
                xTcpClientV4.EndConnect(xConnectResult);
                try
                {
                    if (xTcpClientV4.Connected)
                    {
                        Log("Connected: " + xTcpClientV4.Client.RemoteEndPoint.ToString());
                        xNetworkStream = xTcpClientV4.GetStream();
                        // Timeouts of 15000 ms make blocking reads and writes throw an IOException
                        // instead of waiting forever.
                        xNetworkStream.ReadTimeout = 15000;
                        xNetworkStream.WriteTimeout = 15000;
                    }
                }
                catch
                {
                    throw;
                }
            }
            catch
            {
                // Any failure, whether DNS, timeout or refusal, is logged and the client is closed
                // before the exception reaches the caller.
                Log("Could not establish a connection to the server.");
                xTcpClientV4?.Close();
                throw;
            }
        }
        /// <summary>
        /// Frames the text as a 4-byte BitConverter length in machine byte order, then the UTF-8
        /// bytes. On little-endian hardware "abc" goes out as 03 00 00 00 61 62 63. The length
        /// counts bytes, not characters, so "é" counts as 2.
        /// </summary>
        internal string Send(string sText, bool bGetResponse = true)
        {
            try
            {
                byte[] abSendData = Encoding.UTF8.GetBytes(sText);

                // Records the outgoing byte count in UpdaterLog.txt before anything is written to
                // the socket.
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", "Text Max Length: " + abSendData.Length + Environment.NewLine);

                byte[] aSendBufferSize = BitConverter.GetBytes(abSendData.Length);

                //First, send the maximum buffer size
                xNetworkStream.Write(aSendBufferSize, 0, 4);
                xNetworkStream.Write(abSendData, 0, abSendData.Length);
                if (bGetResponse)
                {
                    byte[] aRecieveBufferSize = new byte[4];
                    // ReadExactly blocks until all 4 bytes arrive, or throws at end of stream.
                    xNetworkStream.ReadExactly(aRecieveBufferSize);

                    int iMaxBufferSize = BitConverter.ToInt32(aRecieveBufferSize, 0);


                    byte[] asRecieveData = new byte[iMaxBufferSize];

                    // Polls up to 25 times at 100 ms, about 2.5 s, then goes on to the read loop
                    // whether or not data arrived.
                    int waitSeconds = 0;
                    while (!xNetworkStream.DataAvailable)
                    {
                        if (waitSeconds == 25)
                        {
                            break;
                        }
                        waitSeconds += 1;
                        Task.Delay(100).Wait();
                    }
                    int iOffset = 0;

                    int iRecievedData;
                    // Gathers partial reads until the declared size is reached: 3000 bytes read as
                    // 1460 then 1540 move the offset 0 → 1460 → 3000. A zero-length response ends
                    // after one read that returns 0, giving "".
                    do
                    {
                        int iRead = xNetworkStream.Read(asRecieveData, iOffset, (iMaxBufferSize - iOffset));
                        if (iRead == 0 && iOffset < iMaxBufferSize)
                        {
                            throw new IOException("Connection closed before the full response was received.");
                        }
                        iRecievedData = iOffset + iRead;
                        iOffset = iRecievedData;
                    } while (iRecievedData != iMaxBufferSize);
                    return System.Text.Encoding.UTF8.GetString(asRecieveData);
                }

                // Without a response the result is an empty string, not null.
                return "";
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the integer as 4 raw bytes with no length prefix, though any reply is still read
        /// as length-prefixed.
        /// </summary>
        internal string Send(int iValue, bool bGetResponse=true)
        {
            try
            {
                int numBytesToSendUsed = 4;
                byte[] abSendData = BitConverter.GetBytes(iValue);
                xNetworkStream.Write(abSendData, 0, numBytesToSendUsed);
                if (bGetResponse)
                {
                    byte[] aRecieveBufferSize = new byte[4];
                    xNetworkStream.ReadExactly(aRecieveBufferSize);
                    byte[] asRecieveData = new byte[BitConverter.ToInt32(aRecieveBufferSize, 0)];
                    xNetworkStream.ReadExactly(asRecieveData);

                    return System.Text.Encoding.UTF8.GetString(asRecieveData);
                }
                return "";
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same framing as Send but skips the file log, reads no reply by default, and
        /// reads any reply with ReadExactly instead of polling.
        /// </summary>
        internal string SendSmallText(string sText, bool bGetResponse=false)
        {
            try
            {
                byte[] abSendData = Encoding.UTF8.GetBytes(sText);
                byte[] aSendBufferSize = BitConverter.GetBytes(abSendData.Length);

                //First, send the maximum buffer size
                xNetworkStream.Write(aSendBufferSize, 0, 4);
                xNetworkStream.Write(abSendData, 0, abSendData.Length);

                if (bGetResponse)
                {
                    byte[] aRecieveBufferSize = new byte[4];
                    xNetworkStream.ReadExactly(aRecieveBufferSize);
                    byte[] asRecieveData = new byte[BitConverter.ToInt32(aRecieveBufferSize, 0)];
                    xNetworkStream.ReadExactly(asRecieveData);

                    return System.Text.Encoding.UTF8.GetString(asRecieveData);
                }
                
                return "";
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads one length-prefixed UTF-8 string; _RecieveUpdate uses it for file names.
        /// </summary>
        private string _Recieve()
        {
            try
            {
                byte[] aRecieveBufferSize = new byte[4];
                xNetworkStream.ReadExactly(aRecieveBufferSize);

                int iRecieveSize = BitConverter.ToInt32(aRecieveBufferSize, 0);


                _LogToFile(string.Format("FileNameSize:{0}", iRecieveSize));


                byte[] asRecieveData = new byte[iRecieveSize];
                xNetworkStream.ReadExactly(asRecieveData);

                return System.Text.Encoding.UTF8.GetString(asRecieveData, 0, iRecieveSize);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Needs Connect to have created the client first; the 50 ms polling has no time limit.
        /// </summary>
        internal void RunUpdate()
        {
            try
            {                
                do
                {
                    Thread.Sleep(50);
                } while (xTcpClientV4.Connected != true);
                // _RecieveUpdate logs and shows its own errors, so most failures during the
                // transfer stop there.
                _RecieveUpdate();
            }
            catch
            {                
                throw;
            }
        }

        /// <summary>
        /// Expects an Int32 file count, then per file a length-prefixed name, an Int64 size and
        /// exactly that many bytes, each answered with a framed "ok".
        /// </summary>
        private void _RecieveUpdate()
        {
            int numBytesToRecieveUsed;
            try
            {

                //Resize the recieve buffer
                numBytesToRecieveUsed = 4;
                byte[] abBytesToRecieve = new byte[numBytesToRecieveUsed];
                xNetworkStream.ReadExactly(abBytesToRecieve);
                // The variable first holds the prefix width and is then reused for the file count.
                numBytesToRecieveUsed = BitConverter.ToInt32(abBytesToRecieve, 0);

                Log.Invoke(string.Format("{0} files to update.", numBytesToRecieveUsed));
                _LogToFile(string.Format("{0} files to update.", numBytesToRecieveUsed));
                // With zero files it returns early; the finally block still closes the stream and
                // socket, and the total bar is left untouched.
                if (numBytesToRecieveUsed == 0)
                {
                    return;
                }

                for (int ii = 0; ii < numBytesToRecieveUsed; ii++)
                {
                    string sFileName = _Recieve();


                    // AddEntry must run on the UI thread, so it goes through the dispatcher and
                    // the result is handled dynamically.
                    dynamic xEntry = m_Log.Dispatcher.Invoke(new Func<object>(() => m_Log.AddEntry(sFileName)));



                    _LogToFile("FileName:" + sFileName);
                    // Set before each file is received, so 3 files show 0%, 33.33% and 66.67%, and
                    // 100% only after the loop.
                    _TotalUpdate(ii, numBytesToRecieveUsed);

                    int numBytesFileSize = 8;
                    byte[] abFileSizeRecieved = new byte[numBytesFileSize];
                    xNetworkStream.ReadExactly(abFileSizeRecieved);
                    long lFileSizeRecieved = BitConverter.ToInt64(abFileSizeRecieved, 0);
                    _LogToFile(string.Format("FileSize:{0}", lFileSizeRecieved));


                    // Throws IOException for a name that leaves the updater folder; the outer
                    // catch handles it and the remaining files are skipped.
                    string sDirectory = Path.GetDirectoryName(_ResolveInside(UpdaterProperties.m_sUpdaterPath, sFileName));
                    string sTargetFile = _ResolveInside(UpdaterProperties.m_sUpdaterPath, sFileName);
                    if (!Directory.Exists(sDirectory))
                    {
                        Directory.CreateDirectory(sDirectory);
                    }


                    // File.Create truncates an existing file, so an interrupted transfer leaves a
                    // partial file on disk.
                    using (FileStream fileStream = File.Create(sTargetFile))
                    using (BinaryWriter xFileWriter = new(fileStream))
                    {
                        try
                        {
                            xEntry.TaskInfoText = "Recieving Data";
                            long lUpdateFileSize = 0;
                            // Chunks are capped at 1500 bytes. A 0-byte file gets an empty buffer,
                            // skips the loop and leaves an empty file.
                            int BufferSize = lFileSizeRecieved > 1500 ? 1500 : (int)lFileSizeRecieved;
                            byte[] FileData = new byte[BufferSize];
                            int iBytesRead;

                            long fSend = 0;
                            _UpdateTotalOfFileProgress(xEntry, lFileSizeRecieved);
                            while (lUpdateFileSize < lFileSizeRecieved)
                            {
                                //Recieving data
                                iBytesRead = xNetworkStream.Read(FileData, 0, BufferSize);
                                if (iBytesRead == 0)
                                {
                                    throw new IOException("Connection closed before the file was fully received.");
                                }
                                xFileWriter.Write(FileData, 0, iBytesRead);
                                lUpdateFileSize += iBytesRead;
                                // Shrinks the last request so no bytes of the next message are
                                // read. For a 4000-byte file, after 3000 bytes the buffer becomes
                                // 1000.
                                if (lUpdateFileSize + BufferSize > lFileSizeRecieved && lUpdateFileSize != lFileSizeRecieved)
                                {
                                    BufferSize = (int)(lFileSizeRecieved - lUpdateFileSize);
                                    FileData = new byte[BufferSize];
                                }
                                Progress.Invoke(iBytesRead);
                                fSend += iBytesRead;
                                // Batches UI updates to when more than 100000 bytes have built up
                                // or the file is complete, which limits dispatcher calls.
                                if (fSend > 100000 || lUpdateFileSize == lFileSizeRecieved)
                                {
                                    _UpdateProgressbar(xEntry, fSend);
                                    fSend = 0;
                                }

                            }

                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            // Closes the file before the acknowledgement is sent.
                            xFileWriter.Close();
                            fileStream.Close();
                        }
                        // One "ok" per file, sent after its bytes are written and without waiting
                        // for a reply.
                        SendSmallText("ok");
                    }
                }
                // Forces the total bar to its maximum and the text to 100%.
                _TotalUpdate(numBytesToRecieveUsed, numBytesToRecieveUsed);
                Log("Finished file transactions");



            }
            catch (Exception e)
            {
                // Logs the error and shows it. The finally block then closes stream and socket, so
                // another batch needs a new Connect.
                _LogToFile(e);
                MessageBox.Show(e.ToString());
            }
            finally
            {
                xNetworkStream.Close();
                xTcpClientV4.Close();
            }
        }
        /// <summary>
        /// Joins base and name by plain concatenation, so the base must end with a separator. The
        /// result must start with the base folder, compared ignoring case. With base C:\App\ and
        /// name ..\x.dll the path becomes C:\x.dll and is rejected.
        /// </summary>
        private static string _ResolveInside(string sBase, string sRelative)
        {
            // An empty base is checked against the current directory.
            string sRoot = Path.GetFullPath(string.IsNullOrEmpty(sBase) ? "." : sBase);
            string sFull = Path.GetFullPath(sBase + sRelative);
            string sPrefix = Path.EndsInDirectorySeparator(sRoot) ? sRoot : sRoot + Path.DirectorySeparatorChar;
            if (!sFull.StartsWith(sPrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("The file name points outside of the program folder: " + sRelative);
            }
            return sFull;
        }
        /// <summary>
        /// Copies element by element; a longer source throws, and the error is wrapped in a new
        /// exception.
        /// </summary>
        private void _CopyIntoArray(ref byte[] abCopyInto, byte[] abCopyFrom)
        {
            try
            {
                for (int ii = 0; ii < abCopyFrom.Length; ii++)
                {
                    if (ii >= abCopyInto.Length)
                    {
                        throw new Exception("The array to copy from is bigger than the array to copy into.");
                    }
                    abCopyInto[ii] = abCopyFrom[ii];
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error copying the array into another", ex);
            }
        }
        /// <summary>
        /// Sets the entry maximum in MB: 5,242,880 bytes becomes 5.0.
        /// </summary>
        private void _UpdateTotalOfFileProgress(dynamic xEntry, Int64 lTotal)
        {
            double dTotal;
            try
            {


                dTotal = 0.0;
                dTotal = lTotal / 1024.0 / 1024.0;

                xEntry.Dispatcher.Invoke(new Action(() =>
                {
                    xEntry.Maximum = dTotal;
                }));
            }
            catch (Exception e)
            {
                _LogToFile(e);
                throw;
            }
        }
        /// <summary>
        /// Adds the batch to the entry value in MB. 102,400 bytes adds about 0.0977, shown as
        /// "0.10/5.00 MB" against a 5 MB file.
        /// </summary>
        private void _UpdateProgressbar(dynamic xEntry, Int64 lRecieved)
        {
            double dRecieved;
            try
            {

                dRecieved = 0;
                dRecieved = lRecieved / 1024.0 / 1024.0;
                xEntry.Dispatcher.Invoke(new Action(() =>
                {
                    xEntry.Value += dRecieved;

                    xEntry.TaskInfoText = string.Format("{0}/{1} MB", xEntry.Value.ToString("0.00"), xEntry.Maximum.ToString("0.00"));
                }));
            }
            catch (Exception e)
            {
                _LogToFile(e);
                throw;
            }
        }

        /// <summary>
        /// Shows the percentage with two decimals. When iUpdate equals iMax it writes exactly
        /// "100%", which also covers iMax 0 without dividing zero by zero.
        /// </summary>
        private void _TotalUpdate(int iUpdate, int iMax)
        {
            try
            {
                m_xTotalProgressbar.Dispatcher.Invoke(() =>
                {
                    m_xTotalProgressbar.Maximum = iMax;
                    m_xTotalProgressbar.Value = iUpdate;
                    if (iUpdate == iMax)
                    {

                        m_xTotalTextBlock.Text = "100%";
                    }
                    else
                    {
                        m_xTotalTextBlock.Text = (((double)iUpdate / (double)iMax) * 100.0).ToString("0.00") + "%";
                    }
                });
            }
            catch (Exception e)
            {
                _LogToFile(e);
                throw;
            }
        }

        /// <summary>
        /// Appends one line to UpdaterLog.txt; the path is concatenated, so m_sUpdaterPath has to
        /// end with a separator.
        /// </summary>
        private void _LogToFile(string sText)
        {
            try
            {
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", sText + Environment.NewLine);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Writes the exception text without a trailing newline.
        /// </summary>
        private void _LogToFile(Exception ex)

        {
            try
            {
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", ex.ToString());
            }
            catch
            {
                throw;
            }
        }
    }
}
