/*
 * Manages one TCP connection for the V1 protocol family: it either dials out (Connect) or accepts
 * a peer (Listen), runs a version-and-timeout handshake, then hands the socket to an
 * INetProtocolV1 whose receive loop runs on a background task. The handshake is asymmetric: the
 * connecting side sends a JSON NetProtocolVersion and reads back a 4-byte timeout, while the
 * listening side reads that JSON, may adopt the peer's version, and replies with its own timeout.
 * Protocol events are re-raised through this class's events, PING strings are answered here, and
 * optional logging writes timestamped lines to a file. Running and Connected are shared by the
 * calling thread and the receive task, which clears both when its loop ends.
 */
using SyriNex.Network.Protocols;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SyriNex.Network.Protocols
{
    /// <summary>
    /// Base class for V1 communication including basic events, initialization, connection, listening functionality and data transfer.
    /// </summary>
    public class NetProtocolBaseV1 : IDisposable
    {
        #region Events
        /// <summary>
        /// Raised for each message that is not a PING or PONG string, with the remote endpoint
        /// added in front of the protocol's arguments.
        /// </summary>
        public event Action<IPEndPoint, string, object, string, Type> ReceivedData = (IP, Name, Data, Reserved, Type) => { return; };
        public event Action<IPEndPoint> Disconnected = x => { return; };
        public event Action<Exception> UnexpectedException = ex => { return; };
        public event Action<FileDataV1> StartedFileTransmission = x => { return; };
        public event Action<FileDataV1> FinishedFileTransmission = x => { return; };
        public event Action<long> DataTransfer = x => { return; };
        #endregion

        #region Public Properties
        /// <summary>
        /// Running means a connect or listen attempt is in progress or active. Connected is set
        /// only after the handshake succeeded and the receive task was started.
        /// </summary>
        public bool Running { get; private set; }
        public bool Connected { get; private set; }


        /// <summary>
        /// Formerly defined target IP
        /// </summary>
        public IPEndPoint Address => m_xRemoteAddress;
        /// <summary>
        /// RemoteTimeout comes from the peer during the handshake. OwnTimeout is the listening
        /// timeout this side announces to the peer.
        /// </summary>
        public int RemoteTimeout { get; private set; }
        public int OwnTimeout { get; private set; }
        public TcpClient Client => m_xClient;

        /// <summary>
        /// Both pass straight through to the current protocol, so they need m_xProtocol to be set.
        /// With an UNKNOWN version, they work only after a Listen handshake has chosen a protocol.
        /// </summary>
        public bool Encrypt { get => m_xProtocol.Encrypt; set => m_xProtocol.Encrypt = value; }

        public byte[] EncryptionKey { set => m_xProtocol.EncryptionKey = value; }

        #endregion

        #region private variables
        /// <summary>
        /// Marked volatile because the receive task and the caller's thread both read this
        /// reference, and Stop and Dispose set it to null.
        /// </summary>
        private volatile INetProtocolV1 m_xProtocol;
        private IPEndPoint m_xRemoteAddress;
        private TcpClient m_xClient;
        private StreamWriter m_xLogWriter;

        /// <summary>
        /// Serializes Log writes that come from the receive task and from caller threads.
        /// </summary>
        private object m_xWriteLockObject = new object();

        JsonSerializerSettings m_xJsonSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Formatting = Formatting.None,
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
        };

        /// <summary>
        /// True only when the constructor opened a log file.
        /// </summary>
        private bool bLog;

        #endregion

        #region Constructors

        /// <summary>
        /// A null sLogPath selects a generated file under the application base directory, and an
        /// empty or whitespace path turns logging off. Any other path is opened after its directory
        /// is created. ENetProtocol.UNKNOWN leaves no protocol set, which only the Listen overloads
        /// can resolve from the peer.
        /// </summary>
        public NetProtocolBaseV1(IPEndPoint xRemoteAddress, ENetProtocol eVersion = ENetProtocol.UNKNOWN, string sLogPath = "")
        {
            try
            {

                // Rejects V2_0 and every value ordered after it in ENetProtocol.
                if (eVersion >= ENetProtocol.V2_0)
                    throw new ArgumentException("This class cannot handle protocols over version 2_0, if you need a higher protocol version , please consider using one of the other base classes for protocol acces such as NetProtocolBaseV1");

                if (sLogPath == null)
                {
                    // Produces a name such as "<base>Logs//NetworkLog - 03-14-27 - <guid>.txt";
                    // the Guid keeps two instances started in the same second apart.
                    sLogPath = AppDomain.CurrentDomain.BaseDirectory + string.Format("Logs//NetworkLog - {0} - {1}.txt", DateTime.Now.ToString("hh-mm-ss"), Guid.NewGuid());
                }

                if (!string.IsNullOrWhiteSpace(sLogPath))
                {
                    if (!Directory.Exists(Path.GetDirectoryName(sLogPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(sLogPath));
                    }

                    m_xLogWriter = new StreamWriter(sLogPath);
                    // AutoFlush pushes each logged line to disk immediately, so the log stays
                    // complete if the process ends abruptly.
                    m_xLogWriter.AutoFlush = true;

                    bLog = true;
                }

                SetProtocolVersion(eVersion);

                if (bLog && m_xProtocol != null)
                {
                    // Routes the protocol's Log event into this file, but only when logging is on.
                    m_xProtocol.Log += Log;
                }

                //Exceptions
                if (xRemoteAddress == null)
                    throw new ArgumentNullException("The remote endpoint can not be null");

                m_xRemoteAddress = xRemoteAddress;
            }
            catch
            {
                throw;
            }

        }

        #endregion

        #region Public methods

        /// <summary>
        /// Failures are caught and not rethrown, including a missing protocol and a refused
        /// connection: the flags are reset and the client is closed, so callers must check
        /// Connected afterwards. A second call while Running returns without doing anything.
        /// </summary>
        public void Connect(IPEndPoint xNewRemoteEndPoint = null, int iConnectTimeout = 1500, int iListeningTimeout = 90)
        {
            try
            {

                if (m_xProtocol == null)
                    throw new ArgumentNullException("There was no protocol set on initialization. Only listening protocol bases can have an unknown protocol version.");

                if (Running)
                    return;

                Running = true;
                //Change remote endpoint
                if (xNewRemoteEndPoint != null)
                    m_xRemoteAddress = xNewRemoteEndPoint;

                m_xClient = new TcpClient();
                // Set before the version is sent, because the version message carries OwnTimeout
                // to the peer.
                OwnTimeout = iListeningTimeout;
                //Connect to the endpoint
                m_xClient.ConnectAsync(m_xRemoteAddress.Address, m_xRemoteAddress.Port).Wait(iConnectTimeout);

                if (!m_xClient.Connected)
                    throw new IOException("Could not establish a connection to the remote location.");

                //Send own Protocol Version
                SendVersion(m_xClient, m_xProtocol.Version);
                //Receive remote Protocol Version
                RemoteTimeout = SimpleNetworking.ReceiveInt(m_xClient.GetStream());

                //TCP stream and protocol comminication begin
                //Set the handler to pass the data to the main layer

                m_xProtocol.Running = true;
                //Start the reading loop on custom port
                Task.Run(() => { Receive(iListeningTimeout); });
                Connected = true;

            }catch
            {
                Connected = false;
                Running = false;
                if (m_xProtocol != null)
                    m_xProtocol.Running = false;
                m_xClient?.Close();
            }
        }

        /// <summary>
        /// Accepts one peer whose address matches m_xRemoteAddress.Address, listening on all
        /// interfaces at m_xRemoteAddress.Port. It waits in one-second steps, iTimeout steps per
        /// round, until a peer completes the handshake or Stop clears Running. Clearing Running
        /// throws TaskCanceledException into the catch block, which stops the listener, resets the
        /// flags and rethrows.
        /// </summary>
        public void Listen(int iTimeout = 15, int iListeningTimeout = 90)
        {
            TcpListener xListener = null;
            try
            {

                if (Running)
                    return;

                Running = true;
                xListener = new TcpListener(IPAddress.Any, m_xRemoteAddress.Port); //Warning, this can throw Socket exceptions (below the exception level of this project)
                xListener.Start();



                Task<TcpClient> xListenerTask = null;
                while (Running)
                {
                    //A new accept only once the last one has a client, so a late client is still taken
                    if (xListenerTask == null || xListenerTask.IsCompleted)
                        xListenerTask = xListener.AcceptTcpClientAsync();
                    //Waiting for available port. if no connection was established during the timeout, retry
                    for (int i = 0; i < iTimeout; i++)
                    {
                        // Waits at most one second, so a Stop call is noticed within about a
                        // second; a faulted accept makes Wait throw into the catch block.
                        xListenerTask.Wait(1_000);

                        if (!Running)
                            throw new TaskCanceledException("Stopped the listening for shutdown");

                        if (xListenerTask.IsCompleted)
                        {
                            // A client from any other address is closed, and the outer loop starts
                            // a fresh accept.
                            if (!(xListenerTask.Result.Client.RemoteEndPoint as IPEndPoint).Address.Equals(m_xRemoteAddress.Address))
                            {
                                xListenerTask.Result.Close();
                                break;
                            }

                            //Accept tcp client requests
                            m_xClient = xListenerTask.Result;
                            OwnTimeout = iListeningTimeout;
                            // CommunicateProtocol reads the peer's version JSON and may create the
                            // protocol. When it returns false, this client is closed and listening
                            // continues.
                            if (!CommunicateProtocol())
                            {
                                xListenerTask.Result.Close();
                                break;
                            }

                            //Sending own Timeout
                            SimpleNetworking.Send(m_xClient.GetStream(), OwnTimeout);

                            //Set the handler to pass the data to the main layer

                            m_xProtocol.Running = true;
                            //Start the reading loop on custom port
                            Task.Run(() => { Receive(iListeningTimeout); });
                            Connected = true;
                            // The listener stops once one peer is connected, so later connection
                            // attempts to this port are refused.
                            xListener.Stop();

                            return;
                        }
                    }
                }

            }
            catch
            {
                xListener?.Stop();
                Connected = false;
                Running = false;
                if (m_xProtocol != null)
                    m_xProtocol.Running = false;
                throw;
            }
        }

        /// <summary>
        /// Handles a client that was already accepted elsewhere: it runs the same handshake and
        /// timeout reply as Listen. On a failed handshake it closes the client and returns without
        /// throwing. It returns immediately if Running or Connected is already set.
        /// </summary>
        public void Listen(TcpClient xClient, int iListeningTimeout = 90)
        {
            try
            {
                if (xClient == null)
                    throw new ArgumentNullException(nameof(xClient));

                if (Running || Connected)
                    return;

                Running = true;

                //Already connected 
                m_xClient = xClient;
                OwnTimeout = iListeningTimeout;
                if (!CommunicateProtocol())
                {
                    Running = false;
                    xClient.Close();
                    return;
                }

                //Sending own Timeout
                SimpleNetworking.Send(m_xClient.GetStream(), OwnTimeout);

                //Set the handler to pass the data to the main layer

                m_xProtocol.Running = true;
                //Start the reading loop on custom port
                Task.Run(() => { Receive(iListeningTimeout); });
                Connected = true;
                return;
            }
            catch
            {
                Connected = false;
                Running = false;
                if (m_xProtocol != null)
                    m_xProtocol.Running = false;
                throw;
            }
        }

        /// <summary>
        /// This and the other send and file methods forward to the current protocol with m_xClient.
        /// They therefore need a protocol and a connected client, which means a successful Connect
        /// or Listen and no Stop since.
        /// </summary>
        public void Send(string sHeader, string sText, string sReserved = "")
        {
            m_xProtocol.Send(m_xClient, sHeader, sText, sReserved);
        }

        public void Send(string sHeader, long iAmount, string sReserved = "")
        {
            m_xProtocol.Send(m_xClient, sHeader, iAmount, sReserved);
        }

        public void Send(string sHeader, byte[] acBytes, string sReserved = "")
        {
            m_xProtocol.Send(m_xClient, sHeader, acBytes, sReserved);
        }

        public void Send(string sHeader, object xData, Type xType, string sReserved = "")
        {
            m_xProtocol.Send(m_xClient, sHeader, xData, xType, sReserved);
        } 

        public void SendFileListener(string sFilePath, string sRelativePath, string sReserved = "")
        {
            m_xProtocol.SendFileListener(m_xClient, sFilePath, sRelativePath, sReserved);
        }

        public void SendFileConnector(IPEndPoint xRemoteAddress, string sFilePath, string sRelativePath, string sReserved = "")
        {
            m_xProtocol.SendFileConnector(xRemoteAddress, sFilePath, sRelativePath, sReserved);
        }

        public void ReceiveFileListener(string sDirectory, string sFileName, string sReserved)
        {
            m_xProtocol.ReceiveFileNewConnectionListener(m_xClient, sDirectory, sFileName, sReserved);
        }

        public void ReceiveFileConnector(IPEndPoint xRemoteAddress, string sDirectory, string sFileName, string sReserved)
        {
            m_xProtocol.ReceiveFileNewConnectionConnector(xRemoteAddress, sDirectory, sFileName, sReserved);
        }

        public void SendFiles(TcpClient xClient, (string RelativeFolder, byte[] Bytes)[] ascxFiles, string sReserved = "")
        {
            m_xProtocol.SendFiles(m_xClient, ascxFiles, sReserved);
        }

        /// <summary>
        /// Tells the protocol to stop, then clears the flags and drops the protocol reference. The
        /// socket is closed by the receive task's finally block once the protocol's Receive
        /// returns, or by Dispose.
        /// </summary>
        public void Stop()
        {
            try
            {
                Running = false;
                //Disable event handler
                if (m_xProtocol != null)
                {
                    m_xProtocol.Running = false;
                    m_xProtocol = null;
                }
                Connected = false;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs on the task started by Connect or Listen and blocks in the protocol's Receive until
        /// that returns or throws. Exceptions go to UnexpectedException instead of escaping the
        /// task. The finally block then closes and disposes the client, clears both flags and
        /// raises Disconnected with the remote address.
        /// </summary>
        private void Receive(int iListeningTimeout)
        {
            try
            {
                //Start reading loop in current thread
                m_xProtocol.Receive(m_xClient, iListeningTimeout);
            }
            catch (Exception ex)
            {
                UnexpectedException(ex);
            }
            finally
            {
                if (m_xClient != null)
                {  
                    //Close the connection
                    lock (m_xClient)
                    {
                        m_xClient?.Close();
                        m_xClient?.Dispose();
                    }
                }

                Connected = false;
                Running = false;
                Disconnected(Address);
            }
        }

        /// <summary>
        /// Returns true only after the peer's version has been read, has matched or been adopted,
        /// and its timeout has been stored. An empty message or a JSON null gives false, as does a
        /// version that differs from a protocol already set. A version this class cannot build is
        /// reported through UnexpectedException and also gives false.
        /// </summary>
        private bool CommunicateProtocol()
        {
            try
            {
                string sRecVersion = "";
                //5 sec is the default timeout for established connections
                if (string.IsNullOrWhiteSpace(sRecVersion = SimpleNetworking.ReceiveString(m_xClient.GetStream(), true, 5_000)))
                {
                    m_xClient = null;
                    return false;
                }


                var xReceivedProtocol = JsonConvert.DeserializeObject<NetProtocolVersion>(sRecVersion, m_xJsonSettings);

                if (xReceivedProtocol == null)
                {
                    m_xClient = null;
                    return false;
                }

                if (m_xProtocol != null && m_xProtocol.Version != xReceivedProtocol.Version)
                    return false;

                // When no protocol is set, the peer's version decides it: V1_0 builds a
                // NetProtocolV1_0, and any other value throws inside SetProtocolVersion.
                if (m_xProtocol == null)
                {
                    try { SetProtocolVersion((ENetProtocol)xReceivedProtocol.Version);
                        if (bLog)
                        {
                            m_xProtocol.Log += Log;
                        }

                    }
                    catch (Exception ex) //When remote protocol version is unsupported for instance ;
                    {
                        m_xClient = null;
                        UnexpectedException(ex);
                        return false;
                    }
                }


                //Now go further with parsing
                RemoteTimeout = xReceivedProtocol.Timeout;
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the protocol for a version and wires its six events to this class's handlers. The
        /// default label sits above UNKNOWN, but C# matches case labels regardless of order. So
        /// UNKNOWN still clears the protocol, while V1_1 and any unlisted value throw.
        /// </summary>
        private void SetProtocolVersion(ENetProtocol eVersion)
        {
            try
            {
                switch (eVersion)
                {
                    case ENetProtocol.V1_0:
                        m_xProtocol = new NetProtocolV1_0(eVersion);
                        m_xProtocol.ReceivedData += Protocol_ReceivedData;
                        m_xProtocol.StoppedReceiving += Protocol_StoppedReceiving;
                        m_xProtocol.UnexpectedExceptions += Protocol_UnexpectedExceptions;
                        m_xProtocol.StartedFileTransmission += Protocol_StartedFileTransmission;
                        m_xProtocol.FinishedFileTransmission += Protocol_FinishedFileTransmission;
                        m_xProtocol.DataTransfer += Protocol_DataTransfer;
                        break;
                    case ENetProtocol.V1_1:
                    default:
                        throw new NotImplementedException("This protocol is not implemented yet");
                    case ENetProtocol.UNKNOWN:
                        m_xProtocol = null;
                        return;
                }

            }
            catch
            {
                throw;
            }

        }

        private void Protocol_DataTransfer(long lBytes)
        {
            DataTransfer(lBytes);
        }

        private void Protocol_UnexpectedExceptions(Exception ex)
        {
            UnexpectedException(ex);
        }

        private void Protocol_StartedFileTransmission(FileDataV1 xFileData)
        {
            StartedFileTransmission(xFileData);
        }

        private void Protocol_FinishedFileTransmission(FileDataV1 xFileData)
        {
            FinishedFileTransmission(xFileData);
        }

        /// <summary>
        /// Sends a NetProtocolVersion carrying Version and OwnTimeout as JSON; the listening peer
        /// reads it in CommunicateProtocol.
        /// </summary>
        private void SendVersion(TcpClient xClient, int iVersion)
        {
            try
            {

                string sVersion = JsonConvert.SerializeObject(new NetProtocolVersion() { Version = iVersion, Timeout = OwnTimeout }, m_xJsonSettings); 

                SimpleNetworking.Send(xClient.GetStream(), sVersion);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Eventhandler
        /// <summary>
        /// Skips writing when logging is off or the connection is not Running. The "hh" format
        /// gives a 12-hour hour with no AM/PM marker.
        /// </summary>
        private void Log(string sInfo)
        {
            try
            {
                if (!bLog || !Running)
                    return;

                lock (m_xWriteLockObject)
                {
                    //Bypass when appending is not setup
                    m_xLogWriter.WriteLine("[" + DateTime.Now.ToString("MM-dd hh:mm:ss:ffff") + "] - " + sInfo);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// A "PING" string is answered with a "PONG" message, and a "PONG" string is dropped;
        /// neither reaches ReceivedData. Exceptions from subscribers are reported through
        /// UnexpectedException instead of being thrown back into the protocol.
        /// </summary>
        private void Protocol_ReceivedData(string sName, object xData, string sReserved, Type xType)
        {
            try
            {
                Log(sName + " res: " + sReserved + " type:" + xType.ToString());

                //Basic ping pong when string in class were available
                if(xType == typeof(string))
                {
                    if((string)xData == "PING")
                    {
                        Send("PONG", "PONG");
                        return; //dont further transmit the event invocation
                    }else if((string)xData == "PONG")
                    {
                        return; //dont further transmit the event invocation
                    }
                }

                ReceivedData?.Invoke(m_xRemoteAddress, sName, xData, sReserved, xType);
            }
            catch (Exception ex)
            {
                UnexpectedException(ex);
            }
        }

        private void Protocol_StoppedReceiving()
        {
            try
            {
                //Disconnected is raised once, by Receive, after the client is closed
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Prevents the cleanup below from running twice.
        /// </summary>
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Dispose() passes true here. Cleanup stops a running connection, clears the protocol
        /// reference, and closes the client and the log writer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (Running)
                        Stop();

                    m_xProtocol = null;
                    m_xClient?.Close();
                    m_xLogWriter?.Close();
                    m_xLogWriter?.Dispose();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
