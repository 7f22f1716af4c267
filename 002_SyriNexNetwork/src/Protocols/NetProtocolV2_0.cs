/*
 * Implements a length-prefixed JSON messaging protocol over TcpClient, with optional AES
 * encryption. File transfers run either on a second TCP connection or on the current one. Each
 * public Send overload wraps its value in a DataV2_0 object and passes it to a private writer.
 * That writer serializes the object, encodes or encrypts it, and writes a 4-byte length followed
 * by the payload while holding a lock on the client. Receive is a polling loop that reads those
 * frames back and raises ReceivedData until Running is cleared, the peer goes away or the idle
 * timeout passes. File methods get a second connection by dialing an endpoint or by opening a
 * listener and announcing its port as a file$connection$out message, then hand the bytes to a
 * fresh NetFileProtocolV2_0 whose events feed this instance's events.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using SyriNex.Core.Cryptography;

namespace SyriNex.Network.Protocols
{
    public class NetProtocolV2_0 : INetProtocolV2
    {
        //Attributes
        public int Version { get; } = Convert.ToInt32(ENetProtocol.V1_0);
        /// <summary>
        /// Receive loops only while this is true, so callers set it before calling Receive and
        /// clear it to stop the loop; Receive's finally block sets it back to false however the
        /// loop ends.
        /// </summary>
        public bool Running { get; set; } = false;
        public bool Encrypt { get; set; } = false;
        /// <summary>
        /// Passed to Crypto on every send and receive while Encrypt is true, and copied into each
        /// NetFileProtocolV2_0 created for a transfer; since AES is symmetric, both peers need the
        /// same key.
        /// </summary>
        public byte[] EncryptionKey { private get; set; }

        private JsonSerializerSettings m_xJsonSettings = new()
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Formatting = Formatting.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
        };

        //Events
        public event Action<string, object, string, string> ReceivedData = delegate{};
        /// <summary>
        /// Every event starts with an empty delegate, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<Exception> UnexpectedExceptions = delegate{};
        public event Action<FileDataV2> StartedFileTransmission = delegate{};
        public event Action<FileDataV2> FinishedFileTransmission = delegate{};
        public event Action<string> Log = delegate{};
        public event Action<long> DataTransfer = delegate{};
        public event Action StoppedReceiving = delegate{};

        //Constructor
        public NetProtocolV2_0(ENetProtocol eVersion)
        {
            // Stores the enum's numeric value; ENetProtocol.DORDATOR and MD_TCP_STRING_BASE both
            // give 200, the V2_0 value.
            Version = Convert.ToInt32(eVersion);
        }

        //Functions
        public void Send(TcpClient xClient, string sHeader, string sText, string sReserved)
        {
            try
            {
                // An empty text is dropped silently unless ProtocolSettings.AllowEmptySends is
                // set, and then nothing is written to the stream.
                if (sText.Length == 0 && !ProtocolSettings.AllowEmptySends) { return; }

                DataV2_0 xData = new(sHeader, sText, "string", sReserved);
                Send(xClient, xData);
            }
            catch { throw; }
        }
        /// <summary>
        /// Numbers have no emptiness check, so 0 is always sent; the type tag is the literal
        /// "long".
        /// </summary>
        public void Send(TcpClient xClient, string sHeader, long lAmount, string sReserved)
        {
            try
            {
                DataV2_0 xData = new(sHeader, lAmount, "long", sReserved);
                Send(xClient, xData);
            }
            catch { throw; }
        }
        public void Send(TcpClient xClient, string sHeader, byte[] acBytes, string sReserved)
        {
            try
            {
                if (acBytes.Length == 0 && !ProtocolSettings.AllowEmptySends) { return; }

                DataV2_0 xData = new(sHeader, acBytes, "byte[]", sReserved);
                Send(xClient, xData);
            }
            catch { throw; }
        }
        public void Send(TcpClient xClient, string sHeader, object Data, string sType, string sReserved)
        {
            try
            {
                // For object payloads only null counts as empty.
                if (Data == null && !ProtocolSettings.AllowEmptySends) { return; }

                DataV2_0 xData = new(sHeader, Data, sType, sReserved);
                Send(xClient, xData);
            }
            catch { throw; }
        }
        public void Send(TcpClient xClient, string sHeader, object Data, Type xType, string sReserved)
        {
            try
            {
                if (Data == null && !ProtocolSettings.AllowEmptySends) { return; }

                // Maps the three built-in payload types to the same tags the other overloads use,
                // and any other type to its short name without a namespace; a FileDataV2 value,
                // for example, is tagged "FileDataV2".
                string sType = xType == typeof(string) ? "string" : xType == typeof(long) ? "long" : xType == typeof(byte[]) ? "byte[]" : xType.Name;
                DataV2_0 xData = new(sHeader, Data, sType, sReserved);
                Send(xClient, xData);
            }
            catch { throw; }
        }
        /// <summary>
        /// Frame writer shared by every public Send: one frame is a 4-byte length followed by that
        /// many payload bytes, which Receive reads back in the same order.
        /// </summary>
        private void Send(TcpClient xClient, DataV2_0 xData)
        {
            try
            {
                // Serialization runs before the lock is taken, so only encoding and the stream
                // write hold the client.
                string sJson = JsonConvert.SerializeObject(xData, m_xJsonSettings);
                byte[] acBytes = null;

                NetworkStream xStream = xClient.GetStream();

                // Locks the TcpClient object itself, the same object Receive and
                // ReceiveFileCurrentConnection lock. The length and payload of one frame therefore
                // go out together, and a send waits while another thread is reading a frame or a
                // file on this client.
                lock (xClient)
                {
                    if (Encrypt)
                    {
                        Log("Encrypted Send-----------");
                        // On every encrypted send, logs the UTF-16 size of the plain JSON and the
                        // cipher bytes in hex.
                        Log("Send -> Bytes pre encrypt - " + Encoding.Unicode.GetBytes(sJson).Length.ToString());

                        acBytes = Crypto.Encrypt_AES_FromString(sJson, EncryptionKey);

                        Log("Send -> bytes - " + BitConverter.ToString(acBytes));
                    }
                    else
                    {
                        // UTF-16 little-endian uses two bytes per char, so a 60-character JSON
                        // string becomes 120 payload bytes.
                        acBytes = Encoding.Unicode.GetBytes(sJson);
                    }

                    // Prefixes the payload length in the machine's byte order from BitConverter;
                    // for 120 payload bytes the frame is 4 + 120 = 124 bytes. Receive decodes the
                    // prefix with BitConverter.ToInt32, so both ends must share a byte order.
                    acBytes = BitConverter.GetBytes(acBytes.Length).Concat(acBytes).ToArray();

                    xStream.Write(acBytes, 0, acBytes.Length);
                    xStream.Flush();
                }
    
                // acBytes already includes the prefix here, so DataTransfer reports 124 for the
                // example above, the same total Receive reports for that frame.
                if (ProtocolSettings.CallDataTransfer) { DataTransfer(acBytes.Length); }
            }
            catch { throw; }
        }

        /// <summary>
        /// Sender side when this peer listens: RequestConnection opens a port and announces it over
        /// xClient. The returned task completes once the peer has connected and the file has been
        /// written to it, and errors inside the continuation go to UnexpectedExceptions instead of
        /// faulting the task.
        /// </summary>
        public Task SendFileListener(TcpClient xClient, string sFilePath, string sRelativePath, string sReserved = "")
        {
            try
            {
                Log("Trying to connect to remote location for file transfer");

                // The announced extra text is the local sFilePath, then "||", then sReserved,
                // carried in the reserved field of the file$connection$out message.
                Task<TcpClient> xConTask = RequestConnection(xClient, sFilePath + "||" + sReserved);
                // With no continuation options this body also runs when the connection task
                // faulted; xConTask.Result then throws an AggregateException, which the catch
                // below reports.
                return xConTask.ContinueWith(TcpClient =>
                {
                    try
                    {
                        Log("Connected to remote location for file transfer");

                        // Each transfer gets a new file protocol that takes the current Encrypt
                        // flag and key.
                        NetFileProtocolV2_0 xNetFP = new()
                        {
                            EncryptionKey = EncryptionKey,
                            Encrypt = Encrypt
                        };
                        // These += lines add the event delegates as they stand at this moment, so
                        // handlers attached to this instance after the transfer starts are not
                        // called for it.
                        xNetFP.Log += Log;
                        xNetFP.BytesTransmissioned += DataTransfer;
                        xNetFP.StartedFileTransmission += StartedFileTransmission;
                        xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                        // FileDataV2 carries the bare file name, the relative path for the
                        // receiver, the current length from FileInfo, and sReserved.
                        xNetFP.SendFile(xConTask.Result, new FileDataV2(
                            Path.GetFileName(sFilePath), 
                            sRelativePath, 
                            new FileInfo(sFilePath).Length, 
                            sReserved), 
                            sFilePath);
                        xNetFP.StartedFileTransmission -= StartedFileTransmission;
                        xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                        xNetFP.BytesTransmissioned -= DataTransfer;
                        xNetFP.Log -= Log;
                        // Closes the second connection this method opened once the file is sent;
                        // xClient stays open.
                        xConTask.Result.Dispose();
                    }
                    catch (Exception Ex)
                    {
                        // Only a completed connection task has a client to dispose, because a
                        // faulted one has no Result.
                        if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); }
                        UnexpectedExceptions(Ex);
                    }
                });
            }
            catch { throw; }
        }
        /// <summary>
        /// Follows the same sequence as SendFileListener, except that it dials xRemoteAddress, so
        /// nothing is announced over an existing client.
        /// </summary>
        public Task SendFileConnector(IPEndPoint xRemoteAddress, string sFilePath, string sRelativePath, string sReserved = "")
        {
            try
            {
                Log("Trying to connect to remote location for file transfer");

                Task<TcpClient> xConTask = ConnectConnection(xRemoteAddress);
                return xConTask.ContinueWith(TcpClient =>
                {
                    try
                    {
                        Log("Connected to remote location for file transfer");

                        NetFileProtocolV2_0 xNetFP = new()
                        {
                            EncryptionKey = EncryptionKey,
                            Encrypt = Encrypt
                        };
                        xNetFP.Log += Log;
                        xNetFP.BytesTransmissioned += DataTransfer;
                        xNetFP.StartedFileTransmission += StartedFileTransmission;
                        xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                        xNetFP.SendFile(xConTask.Result, new FileDataV2(
                            Path.GetFileName(sFilePath), 
                            sRelativePath, 
                            new FileInfo(sFilePath).Length, 
                            sReserved), 
                            sFilePath);
                        xNetFP.StartedFileTransmission -= StartedFileTransmission;
                        xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                        xNetFP.BytesTransmissioned -= DataTransfer;
                        xNetFP.Log -= Log;
                        xConTask.Result.Dispose();
                    }
                    catch (Exception Ex) { if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); } UnexpectedExceptions(Ex); }
                });
            }
            catch { throw; }
        }

        /// <summary>
        /// Receiver side when this peer listens: announces a port with sFileName, "||" and
        /// sReserved as the extra text, then receives one file into sDirectory over the accepted
        /// connection.
        /// </summary>
        public Task ReceiveFileNewConnectionListener(TcpClient xClient, string sDirectory, string sFileName, string sReserved = "")
        {
            try
            {
                Task<TcpClient> xConTask = RequestConnection(xClient, sFileName + "||" + sReserved);
                // NotOnFaulted skips the body if accepting failed. The returned task then ends
                // Canceled, and the failure is reported only by RequestConnection's
                // UnexpectedExceptions call.
                return xConTask.ContinueWith(TcpClient =>
                {
                    try
                    {
                        Log("Client connected for file transfer");

                        NetFileProtocolV2_0 xNetFP = new()
                        {
                            EncryptionKey = EncryptionKey,
                            Encrypt = Encrypt
                        };
                        xNetFP.Log += Log;
                        xNetFP.BytesTransmissioned += DataTransfer;
                        xNetFP.StartedFileTransmission += StartedFileTransmission;
                        xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                        xNetFP.ReceiveFile(xConTask.Result, sDirectory);
                        xNetFP.StartedFileTransmission -= StartedFileTransmission;
                        xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                        xNetFP.BytesTransmissioned -= DataTransfer;
                        xNetFP.Log -= Log;
                        xConTask.Result.Dispose();
                    }
                    catch (Exception Ex) { if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); } UnexpectedExceptions(Ex); }
                }, TaskContinuationOptions.NotOnFaulted);
            }
            catch { throw; }
        }
        /// <summary>
        /// Dials xRemoteAddress and receives one file into sDirectory; as in the listener form, a
        /// failed connect leaves the returned task Canceled.
        /// </summary>
        public Task ReceiveFileNewConnectionConnector(IPEndPoint xRemoteAddress, string sDirectory, string sFileName, string sReserved = "")
        {
            try
            {
                Task<TcpClient> xConTask = ConnectConnection(xRemoteAddress);
                return xConTask.ContinueWith(TcpClient =>
                {
                    try
                    {
                        Log("Client connected for file transfer");

                        NetFileProtocolV2_0 xNetFP = new()
                        {
                            EncryptionKey = EncryptionKey,
                            Encrypt = Encrypt
                        };
                        xNetFP.Log += Log;
                        xNetFP.BytesTransmissioned += DataTransfer;
                        xNetFP.StartedFileTransmission += StartedFileTransmission;
                        xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                        xNetFP.ReceiveFile(xConTask.Result, sDirectory);
                        xNetFP.StartedFileTransmission -= StartedFileTransmission;
                        xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                        xNetFP.BytesTransmissioned -= DataTransfer;
                        xNetFP.Log -= Log;
                        xConTask.Result.Dispose();
                    }
                    catch (Exception Ex) { if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); } UnexpectedExceptions(Ex); }
                }, TaskContinuationOptions.NotOnFaulted);
            }
            catch { throw; }
        }
        /// <summary>
        /// Receives a file over the existing connection without a second socket. It sends a
        /// file$connection request carrying sFileName||sReserved, reads the file from the same
        /// stream, and leaves xClient open.
        /// </summary>
        public void ReceiveFileCurrentConnection(TcpClient xClient, string sDirectory, string sFileName, string sReserved = "")
        {
            try
            {
                // Holding the client lock for the whole transfer keeps a Receive loop on another
                // thread from reading the file bytes as message frames. The nested Send takes the
                // same lock again, which Monitor allows for the thread that already owns it.
                lock (xClient)
                {
                    // The amount is -1 here, where file$connection$out messages carry a port
                    // number.
                    Send(xClient, "file$connection", -1, sFileName + "||" + sReserved);

                    Log("Starting file transfer on current connection.");

                    NetFileProtocolV2_0 xNetFP = new()
                    {
                        EncryptionKey = EncryptionKey,
                        Encrypt = Encrypt
                    };
                    xNetFP.Log += Log;
                    xNetFP.BytesTransmissioned += DataTransfer;
                    xNetFP.StartedFileTransmission += StartedFileTransmission;
                    xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                    xNetFP.ReceiveFile(xClient, sDirectory);
                    xNetFP.StartedFileTransmission -= StartedFileTransmission;
                    xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                    xNetFP.BytesTransmissioned -= DataTransfer;
                    xNetFP.Log -= Log;
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// Dials xRemoteAddress, writes the file count, then sends each file in order over that one
        /// connection; the receiving side reads the count first, as ReceiveFilesConnector does.
        /// </summary>
        public Task SendFilesConnector(IPEndPoint xRemoteAddress, string[] asFilePaths, string[] asRelativePaths, string sReserved)
        {
            try
            {
                Log("Trying to connect to remote location for file transfer");

                var xConTask = ConnectConnection(xRemoteAddress);
                return xConTask.ContinueWith(TcpClient =>
                {
                    try
                    {
                        Log("Connected to remote location for file transfer");

                        NetFileProtocolV2_0 xNetFP = new()
                        {
                            EncryptionKey = EncryptionKey,
                            Encrypt = Encrypt
                        };
                        xNetFP.Log += Log;
                        xNetFP.BytesTransmissioned += DataTransfer;
                        xNetFP.StartedFileTransmission += StartedFileTransmission;
                        xNetFP.FinishedFileTransmission += FinishedFileTransmission;

                        // The count goes first so the receiver knows how many ReceiveFile calls to
                        // make; for an empty array it sends 0 and nothing after it.
                        xNetFP.Send(xConTask.Result.GetStream(), asFilePaths.Count());
                        // asFilePaths and asRelativePaths are paired by index. If asRelativePaths
                        // is shorter, an IndexOutOfRangeException is thrown after the earlier
                        // files have been sent and is reported through UnexpectedExceptions.
                        for (int i = 0; i < asFilePaths.Count(); i++)
                        {
                            xNetFP.SendFile(xConTask.Result, new FileDataV2(
                            Path.GetFileName(asFilePaths[i]), 
                            asRelativePaths[i], 
                            new FileInfo(asFilePaths[i]).Length, 
                            sReserved), 
                            asFilePaths[i]);
                        }

                        xNetFP.StartedFileTransmission -= StartedFileTransmission;
                        xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                        xNetFP.BytesTransmissioned -= DataTransfer;
                        xNetFP.Log -= Log;
                        xConTask.Result.Dispose();
                    }
                    catch (Exception Ex) { if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); } UnexpectedExceptions(Ex); }
                });
            }
            catch { throw; }
        }
        /// <summary>
        /// Listener form of the multi-file send: the announced extra text is every relative path
        /// joined by ";" plus "||" and sReserved. For example, ["a.txt", "b/c.txt"] with "x" gives
        /// "a.txt;b/c.txt||x".
        /// </summary>
        public Task SendFilesListener(TcpClient xClient, string[] asFilePaths, string[] asRelativePaths, string sReserved)
        {
            try
            {
                Log("Trying to connect to remote location for file transfer");

                // Task.Run with a Task-returning lambda unwraps it, so xTask finishes when the
                // transfer continuation does. RequestConnection, which starts the listener and
                // announces the port, runs on a pool thread instead of the caller's, so an
                // exception there faults xTask instead of throwing from this call.
                var xTask = Task.Run(() =>
                {
                    var xConTask = RequestConnection(xClient, string.Join(";", asRelativePaths) + "||" + sReserved);
                    return xConTask.ContinueWith(TcpClient =>
                    {
                        try
                        {
                            Log("Connected to remote location for file transfer");

                            NetFileProtocolV2_0 xNetFP = new()
                            {
                                EncryptionKey = EncryptionKey,
                                Encrypt = Encrypt
                            };
                            xNetFP.Log += Log;
                            xNetFP.BytesTransmissioned += DataTransfer;
                            xNetFP.StartedFileTransmission += StartedFileTransmission;
                            xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                            
                            xNetFP.Send(xConTask.Result.GetStream(), asFilePaths.Count());
                            for (int i = 0; i < asFilePaths.Count(); i++)
                            {
                                xNetFP.SendFile(xConTask.Result, new FileDataV2(
                                Path.GetFileName(asFilePaths[i]), 
                                asRelativePaths[i], 
                                new FileInfo(asFilePaths[i]).Length, 
                                sReserved), 
                                asFilePaths[i]);
                            }

                            xNetFP.StartedFileTransmission -= StartedFileTransmission;
                            xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                            xNetFP.BytesTransmissioned -= DataTransfer;
                            xNetFP.Log -= Log;
                            xConTask.Result.Dispose();
                        }
                        catch (Exception Ex) { if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); } UnexpectedExceptions(Ex); }
                    });
                });

                return xTask;
            }
            catch { throw; }
        }
        /// <summary>
        /// Same as the path overload, but it reads from caller-supplied streams, which it does not
        /// dispose, and it runs RequestConnection on the calling thread.
        /// </summary>
        public Task SendFilesListener(TcpClient xClient, Stream[] axFileStreams, string[] asRelativePaths, string sReserved)
        {
            try
            {
                Log("Trying to connect to remote location for file transfer");

                var xConTask = RequestConnection(xClient, string.Join(";", asRelativePaths) + "||" + sReserved);
                return xConTask.ContinueWith(TcpClient =>
                {
                    try
                    {
                        Log("Connected to remote location for file transfer");

                        NetFileProtocolV2_0 xNetFP = new()
                        {
                            EncryptionKey = EncryptionKey,
                            Encrypt = Encrypt
                        };
                        xNetFP.Log += Log;
                        xNetFP.BytesTransmissioned += DataTransfer;
                        xNetFP.StartedFileTransmission += StartedFileTransmission;
                        xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                        
                        // Writes the stream count before any file, just as the path overloads
                        // write the path count.
                        xNetFP.Send(xConTask.Result.GetStream(), axFileStreams.Count());

                        for (int i = 0; i < axFileStreams.Count(); i++)
                        {
                            // The file name comes from the relative path. Stream.Length needs a
                            // seekable stream; a non-seekable one throws NotSupportedException,
                            // which is reported through UnexpectedExceptions.
                            xNetFP.SendFile(xConTask.Result, new FileDataV2(
                            Path.GetFileName(asRelativePaths[i]), 
                            asRelativePaths[i], 
                            axFileStreams[i].Length, 
                            sReserved), 
                            axFileStreams[i]);
                        }

                        xNetFP.StartedFileTransmission -= StartedFileTransmission;
                        xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                        xNetFP.BytesTransmissioned -= DataTransfer;
                        xNetFP.Log -= Log;
                        xConTask.Result.Dispose();
                    }
                    catch (Exception Ex) { if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); } UnexpectedExceptions(Ex); }
                });
            }
            catch { throw; }
        }
        /// <summary>
        /// Receiver for multi-file sends: dials xRemoteAddress, reads the file count, then receives
        /// that many files into sDirectory.
        /// </summary>
        public Task ReceiveFilesConnector(IPEndPoint xRemoteAddress, string sDirectory)
        {
            try
            {
                var xConTask = ConnectConnection(xRemoteAddress);
                return xConTask.ContinueWith(TcpClient =>
                {
                    try
                    {
                        Log("Client connected for file transfer");

                        NetFileProtocolV2_0 xNetFP = new()
                        {
                            EncryptionKey = EncryptionKey,
                            Encrypt = Encrypt
                        };
                        xNetFP.Log += Log;
                        xNetFP.BytesTransmissioned += DataTransfer;
                        xNetFP.StartedFileTransmission += StartedFileTransmission;
                        xNetFP.FinishedFileTransmission += FinishedFileTransmission;
                        // Reads the count the sender wrote with Send(stream, count), passing 10000
                        // as the timeout argument; a count of 0 or less receives nothing before
                        // the connection is closed.
                        int iAmount = xNetFP.ReceiveInt(xConTask.Result.GetStream(), 10000);
                        for (long i = 0; i < iAmount; i++)
                        {
                            xNetFP.ReceiveFile(xConTask.Result, sDirectory);
                        }
                        xNetFP.StartedFileTransmission -= StartedFileTransmission;
                        xNetFP.FinishedFileTransmission -= FinishedFileTransmission;
                        xNetFP.BytesTransmissioned -= DataTransfer;
                        xNetFP.Log -= Log;
                        xConTask.Result.Dispose();
                    }
                    catch (Exception Ex) { if (xConTask.Status == TaskStatus.RanToCompletion) { xConTask.Result.Dispose(); } UnexpectedExceptions(Ex); }
                }, TaskContinuationOptions.NotOnFaulted);
            }
            catch { throw; }
        }

        /// <summary>
        /// Runs on the calling thread until Running is cleared, the client disconnects, no frame
        /// arrives for iTimeout seconds, or a read fails. Every exit passes through finally, which
        /// clears Running and raises StoppedReceiving once.
        /// </summary>
        public void Receive(TcpClient xClient, int iTimeout = 90)
        {
            try
            {
                int iSize = 0;
                long lTotalBytesRead = 0;

                NetworkStream xStream = xClient.GetStream();
                // One-second read timeouts stop a read from blocking indefinitely. A timed-out
                // read throws IOException, which ends the loop, so a frame whose payload stalls
                // for more than a second stops receiving.
                xStream.ReadTimeout = 1000;
                xClient.ReceiveTimeout = 1000;
                int iRetries = 0;

                Stopwatch xTime = new();

                // iTimeout is an idle limit in seconds, measured first from this point and then
                // from the last decoded frame; 0 or less disables it. With the default of 90, the
                // loop ends after 90 seconds without a frame.
                if (iTimeout > 0)
                {
                    xTime.Start();
                }

                while (Running)
                {
                    // Checked on every pass, which while idle comes about every 50 ms.
                    if (xClient == null || !xClient.Connected || xStream == null || iTimeout > 0 && xTime.Elapsed.TotalSeconds > iTimeout) { return; }

                    if (xClient.Available == 0)
                    {
                        // While nothing is available, each pass sleeps 50 ms. After 21 such
                        // sleeps, about a second, the counter resets and the pass goes on to the
                        // read block, whose DataAvailable test sends it back to the top.
                        if (iRetries++ > 20)
                        {
                            iRetries = 0;
                        }
                        else
                        {
                            Thread.Sleep(50);
                            continue;
                        }
                    }

                    // IOException, which includes read timeouts and ReadPayload's
                    // EndOfStreamException, is logged and ends the loop. ObjectDisposedException
                    // ends it silently. Anything else, such as the exception for a negative
                    // length, reaches the outer catch and UnexpectedExceptions.
                    try
                    {
                        byte[] acReceiveBytes = new byte[sizeof(Int32)];
                        lTotalBytesRead = 0;

                        lock (xClient)
                        {
                            int iHeaderRead = 0;
                            // DataAvailable is tested again because the retry fall-through above
                            // reaches this point even when nothing has arrived; a read of 0 bytes
                            // also skips the pass, and continue releases the lock.
                            if (!xStream.DataAvailable || (iHeaderRead = xStream.Read(acReceiveBytes, 0, 4)) == 0)
                            {
                                continue;
                            }
                            // ReadPayload completes a header split across reads; for example, if 1
                            // byte arrived now, the remaining 3 are read into offsets 1 to 3.
                            if (iHeaderRead < 4) { ReadPayload(xStream, 4 - iHeaderRead).CopyTo(acReceiveBytes, iHeaderRead); }

                            // Uses the same BitConverter byte order as the sender's prefix.
                            iSize = BitConverter.ToInt32(acReceiveBytes, 0);
                            // Negative lengths are rejected before any buffer is allocated.
                            if (iSize < 0)
                            {
                                throw new InvalidDataException("Invalid message length: " + iSize);
                            }

                            // Reads exactly iSize bytes or throws. The lock is still held, so no
                            // other locked read or send on this client runs until the frame is
                            // handled.
                            acReceiveBytes = ReadPayload(xStream, iSize);
                            lTotalBytesRead = acReceiveBytes.Length;
                            // Reports the payload plus the 4-byte prefix, the same total the
                            // sender reported.
                            if (ProtocolSettings.CallDataTransfer) { DataTransfer(lTotalBytesRead + sizeof(Int32)); }

                            string sJson = "";
                            if (Encrypt)
                            {
                                sJson = Crypto.Decrypt_AES_ToString(acReceiveBytes, EncryptionKey);
                            }
                            else
                            {
                                // Decodes as UTF-16, the encoding the sender uses for unencrypted
                                // frames.
                                sJson = Encoding.Unicode.GetString(acReceiveBytes, 0, iSize);
                            }

                            var xData = JsonConvert.DeserializeObject<DataV2_0>(sJson, m_xJsonSettings);

                            // Handlers run on this thread while the client lock is held, so Sends
                            // from other threads on this client wait until the handlers return; a
                            // handler's own Send on this thread re-enters the lock.
                            ReceivedData(xData.Name, xData.Data, xData.Reserved, xData.Type);
                        }

                        // Only a decoded frame resets the idle timer; empty polls do not.
                        if (iTimeout > 0)
                        {
                            xTime.Restart();
                        }
                    }
                    catch (IOException) { Log("IOException"); return; }
                    catch (ObjectDisposedException) { return; }
                    catch { throw; }
                }
            }
            catch (Exception Ex) { UnexpectedExceptions(Ex); }
            finally { Running = false; StoppedReceiving(); }
        }

        /// <summary>
        /// Reads exactly iSize bytes in chunks of at most 81920 and throws EndOfStreamException if
        /// the stream ends first. For iSize 200000 the reads ask for 81920, 81920 and 36160 bytes,
        /// with more reads if the stream returns less; iSize 0 returns an empty array without
        /// reading.
        /// </summary>
        private static byte[] ReadPayload(NetworkStream xStream, int iSize)
        {
            using MemoryStream xBuffer = new();
            byte[] acChunk = new byte[Math.Min(iSize, 81920)];
            while (xBuffer.Length < iSize)
            {
                int iRead = xStream.Read(acChunk, 0, (int)Math.Min(acChunk.Length, iSize - xBuffer.Length));
                if (iRead == 0) { throw new EndOfStreamException(); }
                xBuffer.Write(acChunk, 0, iRead);
            }
            return xBuffer.ToArray();
        }

        /// <summary>
        /// Dials xRemoteAddress on a pool thread; a failure is raised through UnexpectedExceptions
        /// and rethrown, so the returned task faults.
        /// </summary>
        private Task<TcpClient> ConnectConnection(IPEndPoint xRemoteAddress)
        {
            try
            {
                return Task.Run(() =>
                {
                    try
                    {
                        TcpClient xClient = new TcpClient();
                        xClient.Connect(xRemoteAddress);
                        return xClient;
                    }
                    catch (Exception Ex) { UnexpectedExceptions(Ex); throw; }
                });
            }
            catch { throw; }
        }
        /// <summary>
        /// Listens on a port chosen by the operating system and sends its number to the peer over
        /// xClient as a file$connection$out message, with sExtra as the reserved text. It returns a
        /// task that accepts exactly one connection and then stops the listener.
        /// </summary>
        private Task<TcpClient> RequestConnection(TcpClient xClient, string sExtra)
        {
            try
            {
                // Port 0 makes the operating system choose a free port on all interfaces, and the
                // chosen port is read back from LocalEndpoint.
                TcpListener xListener = new TcpListener(IPAddress.Any, 0);
                xListener.Start();

                // The port is announced before the accept begins; this works because the started
                // listener already queues incoming connections.
                this.Send(xClient, "file$connection$out", (xListener.LocalEndpoint as IPEndPoint).Port, sExtra);

                Log("Listening for file transport on port " + (xListener.LocalEndpoint as IPEndPoint).Port);

                return Task.Run(() =>
                {
                    try
                    {
                        // No timeout is set on the accept, so the task waits until the peer
                        // connects; the finally block stops the listener either way.
                        return xListener.AcceptTcpClient();
                    }
                    catch (Exception Ex) { UnexpectedExceptions(Ex); throw; }
                    finally { xListener.Stop(); }
                });
            }
            catch { throw; }
        }
    }
}
