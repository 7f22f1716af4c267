using SyriNex.Core;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace SyriNex.Network.Protocols
{
    public class NetProtocolBaseV2 : IDisposable
    {
        #region Variables

        private Object m_xWriteLockObject = new();
        private volatile INetProtocolV2 m_xProtocol;
        private IPEndPoint m_xRemoteAddress;
        private TcpClient m_xClient;
        private StreamWriter m_xLogWriter;
        private Boolean disposedValue;
        private Boolean bLog = false;
        private JsonSerializerSettings m_xJsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            MissingMemberHandling = MissingMemberHandling.Error,
            Formatting = Formatting.None,
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
        };

        #endregion Variables

        #region Properties

        public Boolean Running { get; private set; } = false;

        public Boolean Connected { get; private set; } = false;

        public IPEndPoint Address => m_xRemoteAddress;

        public Int32 RemoteTimeout { get; private set; }

        public Int32 OwnTimeout { get; private set; }

        public TcpClient Client => m_xClient;

        public Boolean Encrypt { get => m_xProtocol.Encrypt; set { m_xProtocol.Encrypt = value; } }

        public Byte[] EncryptionKey { set => m_xProtocol.EncryptionKey = value; }
        #endregion Properties

        #region Events

        public event Action<IPEndPoint, String, Object, String, String> ReceivedData = delegate { };

        public event Action<IPEndPoint> Disconnected = delegate { };

        public event Action<Exception> UnexpectedException = delegate { };

        public event Action<FileDataV2> StartedFileTransmission = delegate { };

        public event Action<FileDataV2> FinishedFileTransmission = delegate { };

        public event Action<Int64> DataTransfer = delegate { };

        #endregion Events

        #region Constructors

        /// <summary>
        /// This class is the base of the connection for all versions from <see cref="ENetProtocol.V2_0"/> on.
        /// If you need a lower version use <see cref="NetProtocolBaseV1"/>
        /// The establishment of the connection is evaluated inside the methods
        /// <see cref="Connect(IPEndPoint, Int32, Int32)"/> and <see cref="Listen(Int32, Int32)"/>
        /// </summary>
        /// <param name="xRemoteAddress">
        /// In the case of the <see cref="Connect(IPEndPoint, Int32, Int32)"/> method it is
        /// the remote endpoint it tries to connect. <br></br> And in the <see cref="Listen(Int32, Int32)"/> method
        /// it is the endpoint it tries to receive the response of the
        /// clients endpoint. In <see cref="Listen(Int32, Int32)"/> this address
        /// is then used to only recognize a client on this port as a trusted
        /// connection
        /// </param>
        /// <param name="eVersion">
        ///  Optional you can set the protocol version of the connection! This is only needed
        ///  if the protocol should only listen / receive data. Because then there is no
        ///  need to match the protocol versions!
        /// </param>
        /// <param name="sLogPath">
        /// This parameter enables the logging for this connection. If the path is empty or whitespace no
        /// log will be created. Passing NULL as "sLogPath" will generate a path in the logs directory of the application
        /// with the current system time and a new guid attached to make the log easily identifiable!!
        /// Warning: Set this parameter explicitly empty in release! It could mega spam your drive
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown if the protocol version is lower than <see cref="ENetProtocol.V2_0"/>
        /// and not unknown.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the remote address parameter is null.
        /// </exception>
        public NetProtocolBaseV2(IPEndPoint xRemoteAddress, ENetProtocol eVersion = ENetProtocol.UNKNOWN, String sLogPath = "")
        {
            try
            {
                if (eVersion < ENetProtocol.V2_0 && eVersion != ENetProtocol.UNKNOWN)
                    throw new ArgumentException("The minimum protocol version for this class is 2_0, in case you " +
                        "need a lower version use the NetProtocolBaseV1");
                if (sLogPath == null)
                    sLogPath = AppDomain.CurrentDomain.BaseDirectory + 
                        $"Logs//NetworkLog - {DateTime.Now.ToString("hh-mm-ss")} - {Guid.NewGuid()}.txt";
                if (!String.IsNullOrWhiteSpace(sLogPath))
                {
                    if (!Directory.Exists(Path.GetDirectoryName(sLogPath)))
                        Directory.CreateDirectory(Path.GetDirectoryName(sLogPath));
                    m_xLogWriter = new StreamWriter(sLogPath);
                    m_xLogWriter.AutoFlush = true;
                    bLog = true;
                }
                SetProtocolVersion(eVersion);
                if(bLog && m_xProtocol != null)
                    m_xProtocol.Log += Log;
                if (xRemoteAddress == null)
                    throw new ArgumentNullException("The remote endpoint can not be null");
                m_xRemoteAddress = xRemoteAddress;
            }
            catch
            {
                throw;
            }
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// This method is used from the client if the remote location
        /// is reachable and starts listening until the async running task
        /// receives a timeout or the Stop() method is called. This methods
        /// starts another task in which the receiving loop is based.
        /// </summary>
        /// <param name="iConnectTimeout">How long the client waits at most until it declares
        /// the connection to be a timeout</param>
        /// <param name="iListeningTimeout">How long the client waits at most
        /// until the remote server does not send anything, until it declares
        /// the connection is timeouted.</param>
        public void Connect(IPEndPoint xNewRemoteEndPoint = null, Int32 iConnectTimeout = 1500, Int32 iListeningTimeout = 90)
        {
            try
            {
                if (m_xProtocol == null)
                    throw new ArgumentNullException("There was no protocol set on initialization. Only listening protocol bases can have " +
                        "an unknown protocol version.");
                if (Running)
                    return;
                Running = true;
                if (xNewRemoteEndPoint != null)
                    m_xRemoteAddress = xNewRemoteEndPoint;
                m_xClient = new TcpClient();
                OwnTimeout = iListeningTimeout;
                m_xClient.ConnectAsync(m_xRemoteAddress.Address, m_xRemoteAddress.Port).Wait(iConnectTimeout);
                if (!m_xClient.Connected)
                    throw new IOException("Could not establish a connection to the remote location.");
                SendVersion(m_xClient, m_xProtocol.Version);
                /*Blocking Read (Send Version Control) 
                * We force a remote timeout to know how long the client / remote waits at most!*/
                RemoteTimeout = SimpleNetworking.ReceiveInt(m_xClient.GetStream());
                m_xProtocol.Running = true;
                Task.Run(() => { Receive(iListeningTimeout); });
                Connected = true;
            }
            catch
            {
                Connected = false;
                Running = false;
                if (m_xProtocol != null)
                    m_xProtocol.Running = false;
                m_xClient?.Close();
            }
        }

        /// <summary>
        /// This method is used from the server to establish the connection to the client.
        /// It starts a new async running task in which the loop is based on until it is 
        /// either stopped or it receives a timeout from the clients side
        /// </summary>
        /// <param name="iTimeout">How many seconds the server waits
        /// at most until another connection is expected. There is a seperate timer
        /// in the loop for the timeout after the first connection. In the method 
        /// Connect() you can make a seperate timeout for the max. connect timeout!</param>
        /// <param name="iListeningTimeout">How many seconds the server waits
        /// at most until he expects a message from the clients side. This will be send to
        /// the client to be able to adapt to the servers timing. In case no message will be sent
        /// until this timeout expires, the connection will be stopped automatically.</param>
        public void Listen(Int32 iTimeout = 15, Int32 iListeningTimeout = 90)
        {
            TcpListener xListener = null;
            try
            {
                if (Running)
                    return;
                Running = true;
                xListener = new TcpListener(IPAddress.Any, m_xRemoteAddress.Port);
                xListener.Start();
                Task<TcpClient> xLoopAwaiter = null;
                while (Running)
                {
                    //A new accept only once the last one has a client, so a late client is still taken
                    if (xLoopAwaiter == null || xLoopAwaiter.IsCompleted)
                        xLoopAwaiter = xListener.AcceptTcpClientAsync();
                    for (int i = 0; i < iTimeout; i++)
                    {
                        xLoopAwaiter.Wait(1000);
                        if (!Running)
                            throw new TaskCanceledException("Stopped the listening for shutdown");
                        if (xLoopAwaiter.IsCompleted)
                        {
                            if (!(xLoopAwaiter.Result.Client.RemoteEndPoint as IPEndPoint).Address.Equals(m_xRemoteAddress.Address))
                            {
                                xLoopAwaiter.Result.Close();
                                break;
                            }
                            m_xClient = xLoopAwaiter.Result;
                            OwnTimeout = iListeningTimeout;
                            if (!CommunicateProtocol())
                            {
                                xLoopAwaiter.Result.Close();
                                break;
                            }
                            SimpleNetworking.Send(m_xClient.GetStream(), OwnTimeout);
                            m_xProtocol.Running = true;
                            Task.Run(() => { Receive(iListeningTimeout); });
                            Connected = true;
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
        /// Alternative to the Listen(int iTimeout) method, removed the wait to connect since the wait is the TcpListeners job
        /// </summary>
        /// <param name="xClient">The client (should generally be result of a listening task that got the client more async)</param>
        /// <param name="iListeningTimeout">How many seconds the server waits
        /// at most until he expects a message from the clients side. This will be send to
        /// the client to be able to adapt to the servers timing. In case no message will be sent
        /// until this timeout expires, the connection will be stopped automatically.</param>
        public void Listen(TcpClient xClient, Int32 iListeningTimeout = 90)
        {
            try
            {
                if (xClient == null)
                    throw new ArgumentNullException("xClient");
                if (Running || Connected)
                    return;
                Running = true;
                m_xClient = xClient;
                OwnTimeout = iListeningTimeout;
                if (!CommunicateProtocol())
                {
                    Running = false;
                    xClient.Close();
                    return;
                }
                SimpleNetworking.Send(m_xClient.GetStream(), OwnTimeout);
                m_xProtocol.Running = true;
                Task.Run(() => { Receive(iListeningTimeout); });
                Connected = true;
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
        /// Sends basic typed data to the other endpoint
        /// </summary>
        /// <param name="sHeader">As example "print", "update" or "reload"</param>
        /// <param name="sText">The content which is identified by the header.
        /// As example you can send messages from one client to another</param>
        public void Send(String sHeader, String sText, String sReserved = "") => m_xProtocol.Send(m_xClient, sHeader, sText, sReserved);

        /// <summary>
        /// Sends basic typed data to the other endpoint
        /// </summary>
        /// <param name="sHeader">As example "print", "update" or "reload"</param>
        /// <param name="iAmount">The number to send with the recognized header.
        /// As example the number of elements left to send</param>
        public void Send(String sHeader, Int64 iAmount, String sReserved = "") => m_xProtocol.Send(m_xClient, sHeader, iAmount, sReserved);

        /// <summary>
        /// Sends basic typed data to the other endpoint
        /// </summary>
        /// <param name="sHeader">As example "print", "update" or "reload"</param>
        /// <param name="acBytes">The bytes that where sent, as example a json string converted to bytes:
        /// <code>
        /// System.Text.Encoding.UTF.ToBytes(sJson)
        /// </code></param>
        public void Send(String sHeader, byte[] acBytes, String sReserved = "") => m_xProtocol.Send(m_xClient, sHeader, acBytes, sReserved);

        /// <summary>
        /// Sends an object serialized to other endpoint
        /// </summary>
        /// <param name="sHeader">As example "print", "update" or "reload"</param>
        /// <param name="xData">The object containing the content which is identified by
        /// the header. As example you can send a Testresult to your server </param>
        /// <param name="sType">The type of the serialized Object as string. You can use
        /// <code>.GetType().ToString()</code> to read the type.
        /// Since the object is serialized in json the object can be deserialized from
        /// the protocol with:
        /// <code>JsonConverter.DeserializeObject(data, Type.GetType(itemType))</code></param>
        public void Send(String sHeader, Object xData, String sType, String sReserved = "") => m_xProtocol.Send(m_xClient, sHeader, xData, sType, sReserved);

        /// <summary>
        /// Sends an object serialized to other endpoint
        /// </summary>
        /// <param name="sHeader">As example "print", "update" or "reload"</param>
        /// <param name="xData">The object containing the content which is identified by
        /// the header. As example you can send a Testresult to your server </param>
        /// <param name="xType">The type of the serialized Object as string. You can use
        /// <code>.GetType().ToString()</code> to read the type.
        /// Since the object is serialized in json the object can be deserialized from
        /// the protocol with:
        /// <code>JsonConverter.DeserializeObject(<paramref name="xData"/>, Type.GetType([..]))</code></param>

        public void Send(String sHeader, Object xData, Type xType, String sReserved = "") => m_xProtocol.Send(m_xClient, sHeader, xData, xType, sReserved);

        /// <summary>
        /// Sends a file to the endpoint as defined in constructor
        /// </summary>
        /// <param name="sFilePath">The path to the file that should be sent</param>
        /// <param name="sRelativePath">The relative path on the listeners side
        /// in case the file is requested from another path and the directory-structure
        /// should be maintained. Otherwise all files are saved into one directory!
        /// - a "null or empty" path will throw an argument exception</param>
        /// <param name="sReserved">Sets the reserved field for all messages being sent inside this method.</param>
        public void SendFileListener(String sFilePath, String sRelativePath, String sReserved = "") => 
            m_xProtocol.SendFileListener(m_xClient, sFilePath, sRelativePath, sReserved);

        /// <summary>
        /// Sends a file to the endpoint as defined in constructor
        /// </summary>
        /// <param name="sFilePath">The path to the file that should be sent</param>
        /// <param name="sRelativePath">The relative path on the listeners side
        /// in case the file is requested from another path and the directory-structure
        /// should be maintained. Otherwise all files are saved into one directory!
        /// - a "null or empty" path will throw an argument exception</param>
        public void SendFileConnector(IPEndPoint xRemoteAddress, String sFilePath, String sRelativePath, String sReserved = "") =>
            m_xProtocol.SendFileConnector(xRemoteAddress, sFilePath, sRelativePath, sReserved);

        /// <summary>
        /// Receives a file to a target directory and trys to save it with its extern name
        /// or an arbitrary name if that failed!
        /// </summary>
        /// <param name="sDirectory">The directory to store the received file in</param>
        /// <param name="sReserved">Sets the reserved field for all messages being sent inside this method.</param>
        public void ReceiveFileListener(String sDirectory, String sFileName, String sReserved = "") => 
            m_xProtocol.ReceiveFileNewConnectionListener(m_xClient, sDirectory, sFileName, sReserved);

        /// <summary>
        /// Receives a file to a target directory and trys to save it with its extern name
        /// or an arbitrary name if that failed!
        /// </summary>
        /// <param name="sDirectory">The directory to store the received file in</param>
        public void ReceiveFileConnector(IPEndPoint xRemoteAddress, String sDirectory, String sFileName, String sReserved = "") =>
            m_xProtocol.ReceiveFileNewConnectionConnector(xRemoteAddress, sDirectory, sFileName, sReserved);
        /// <summary>
        /// Same as <see cref="SendFileConnector(IPEndPoint, String, String, String)"/> only with multiple files!
        /// </summary>
        /// <param name="asFilePaths">Same as <see cref="SendFileConnector(IPEndPoint, String, String, String)"/> only with multiple files!</param>
        /// <param name="asRelativePaths">Same as <see cref="SendFileConnector(IPEndPoint, String, String, String)"/> only with multiple files!</param>
        /// <param name="sReserved">Sets the reserved field for all messages being sent inside this method.</param>
        public void SendFilesConnector(IPEndPoint xRemoteAddress, String[] asFilePaths, String[] asRelativePaths, String sReserved = "") =>
            m_xProtocol.SendFilesConnector(xRemoteAddress, asFilePaths, asRelativePaths, sReserved);
        /// <summary>
        /// Same as <see cref="SendFileListener(String, String, String)"/> only with multiple files!
        /// </summary>
        /// <param name="asFilePaths">Same as <see cref="SendFileListener(String, String, String)"/> only with multiple files!</param>
        /// <param name="asRelativePaths">Same as <see cref="SendFileListener(String, String, String)"/> only with multiple files!</param>
        /// <param name="sReserved">Sets the reserved field for all messages being sent inside this method.</param>
        public void SendFilesListener(String[] asFilePaths, String[] asRelativePaths, String sReserved = "") => 
            m_xProtocol.SendFilesListener(m_xClient, asFilePaths, asRelativePaths, sReserved);
        /// <summary>
        /// Same as <see cref="SendFileListener(String, String, String)"/> only with multiple files!
        /// </summary>
        /// <param name="axFileStreams">Streams that don't refer to a file path</param>
        /// <param name="asRelativePaths">Same as <see cref="SendFileListener(String, String, String)"/></param>
        /// <param name="sReserved">Sets the reserved field for all messages being sent inside this method.</param>
        public void SendFilesListener(Stream[] axFileStreams, String[] asRelativePaths, String sReserved = "") =>
            m_xProtocol.SendFilesListener(m_xClient, axFileStreams, asRelativePaths, sReserved);
        /// <summary>
        /// This method receives a complete list of files which was sent by another
        /// endpoint with <see cref="SendFilesListener(string[], string[], string)"/>
        /// </summary>
        /// <param name="sDirectory">The path of the directory that should be used as the default root directory for the files being transferred</param>
        public void ReceiveFilesConnector(IPEndPoint xRemoteAddress, String sDirectory) => m_xProtocol.ReceiveFilesConnector(xRemoteAddress, sDirectory);

        /// <summary>
        /// Stops the loop that receives data, after the next timeout - also
        /// prepares the protocol for the next usage. In case you set the 
        /// timeout to a infinite high number you must call this method another
        /// time to end the connection!
        /// </summary>
        public void Stop()
        {
            try
            {
                Running = false;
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
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// This method starts the receiving of the currently implemented protocol,
        /// listening is handled in seperate async task so this method doesn't
        /// need to be called async!
        /// </summary>
        /// <param name="iListeningTimeout"> The timeout that is expected from 
        /// the remote endpoint. I.e. how long this endpoint should wait until a
        /// the remote endpoint has to send data. This timeout Parameter is send
        /// to the remote endpoint to be adaptive. </param>
        private void Receive(Int32 iListeningTimeout)
        {
            try
            {
                m_xProtocol.Receive(m_xClient, iListeningTimeout);
            }
            catch (Exception ex)
            {
                UnexpectedException?.Invoke(ex);
            }
            finally
            {
                if (m_xClient != null)
                    lock (m_xClient)
                    {
                        m_xClient?.Close();
                        m_xClient?.Dispose();
                    }
                Connected = false;
                Running = false;
                Disconnected?.Invoke(Address);
            }
        }

        /// <summary>
        /// This method exchanges the version of the protocols used!
        /// If the version differs the return is false meaning the
        /// connection must be stoped / closed -> prevents endless
        /// exchange errors
        /// </summary>
        /// <returns>True if the protocol versions don't differ</returns>
        private Boolean CommunicateProtocol()
        {
            try
            {
                //Check protocol version match 
                String buffer = "";
                if(String.IsNullOrWhiteSpace(buffer = SimpleNetworking.ReceiveString(m_xClient.GetStream(), true, 5000)))
                {
                    m_xClient = null;
                    return false;   
                }
                NetProtocolVersion xRemoteProtocol = JsonConvert.DeserializeObject<NetProtocolVersion>(buffer, m_xJsonSettings);
                if (xRemoteProtocol == null)
                {
                    m_xClient = null;
                    return false;
                }
                if (m_xProtocol != null && m_xProtocol.Version != xRemoteProtocol.Version) 
                    return false;

                if (m_xProtocol == null)
                {
                    //If this protocol was not set through the endpoint, it changes it to the 
                    //version of the remote endpoint, which may throw an exception
                    try
                    {
                        SetProtocolVersion((ENetProtocol)xRemoteProtocol.Version);
                        if (bLog)
                            m_xProtocol.Log += Log;
                    }
                    catch (Exception ex)
                    {
                        m_xClient = null;
                        UnexpectedException.Invoke(ex);
                        return false;
                    }
                }
                //Set the remote´s timeout first to maintain the same protocol for both sides!
                RemoteTimeout = xRemoteProtocol.Timeout;
                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method sets the current protocol to the 
        /// desired protocol version, all options of the 
        /// protocols are still valid!
        /// The receiving loop will change as well as the way 
        /// data is handled
        /// </summary>
        /// <param name="eVersion">The enum representation of the
        /// desired version number</param>
        private void SetProtocolVersion(ENetProtocol eVersion)
        {
            try
            {
                switch (eVersion)
                {
                    case ENetProtocol.V1_1:
                        throw new NotImplementedException("This protocol is not implemented yet");
                    case ENetProtocol.V2_0:
                        m_xProtocol = new NetProtocolV2_0(eVersion);
                        m_xProtocol.ReceivedData += Protocol_ReceivedData;
                        m_xProtocol.StoppedReceiving += Protocol_StoppedReceiving;
                        m_xProtocol.UnexpectedExceptions += Protocol_UnexpectedExceptions;
                        m_xProtocol.StartedFileTransmission += Protocol_StartedFileTransmission;
                        m_xProtocol.FinishedFileTransmission += Protocol_FinishedFileTransmission;
                        m_xProtocol.DataTransfer += Protocol_DataTransfer;
                        break;
                    case ENetProtocol.UNKNOWN:
                        m_xProtocol = null;
                        break;
                    default:
                        throw new ArgumentException("This protocol version is not supported with this class");
                }
            }
            catch
            {
                throw;
            }
        }

        private void Protocol_DataTransfer(Int64 lBytes)
        {
            DataTransfer.Invoke(lBytes);
        }

        private void Protocol_UnexpectedExceptions(Exception ex)
        {
            UnexpectedException.Invoke(ex);
        }

        private void Protocol_StartedFileTransmission(FileDataV2 xFileData)
        {
            StartedFileTransmission.Invoke(xFileData);
        }

        private void Protocol_FinishedFileTransmission(FileDataV2 xFileData)
        {
            FinishedFileTransmission.Invoke(xFileData);
        }

        /// <summary>
        /// Only sends the protocol version and the timeout through the network
        /// Since this communication is done first we can't use any
        /// protocol based method
        /// </summary>
        /// <param name="xClient">the client to send through</param>
        /// <param name="iVersion">the Int32 to represent the protocol</param>
        private void SendVersion(TcpClient xClient, Int32 iVersion)
        {
            try
            {
                String sMessage = JsonConvert.SerializeObject(new NetProtocolVersion()
                {
                    Version = iVersion,
                    Timeout = OwnTimeout,
                }, m_xJsonSettings);
                SimpleNetworking.Send(xClient.GetStream(), sMessage);
            }
            catch
            {
                throw;
            }
        }

        private void Log(String sInfo)
        {
            try
            {
                if (!bLog || !Running)
                    return;
                lock (m_xWriteLockObject)
                {
                    m_xLogWriter.WriteLine("[" + DateTime.Now.ToString("MM-dd hh:mm:ss:ffff") + "] - " + sInfo);

                }
            }
            catch { throw; }
        }
        #endregion Private Methods

        #region EventHandling

        /// <summary>
        /// This method receives data of the protocol and handles the forwarding
        /// to the Received Data event. Only type string is used to check for
        /// ping pong requests!
        /// </summary>
        /// <param name="sName">Message name (header of the message)</param>
        /// <param name="xData">The content of the message </param>
        /// <param name="sType">The serialized type of the content</param>
        private void Protocol_ReceivedData
            (String sName, Object xData, String sReserved, String sType)
        {
            try
            {
                Log(sName + " res: " + sReserved + " type:" + sType);
                if (sType == "string")
                {
                    if ((String)xData == "PING")
                    {
                        Send("PONG", "PONG", "");
                        return;
                    }
                    if ((String)xData == "PONG")
                    {
                        return;
                    }
                }
                ReceivedData(m_xRemoteAddress, sName, xData, sReserved, sType);
            }
            catch (Exception ex)
            {
                UnexpectedException.Invoke(ex);
            }
        }

        /// <summary>
        /// This event notifies about the stop of the receiving loop
        /// </summary>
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
        #endregion EventHandling

        #region Dispose

        protected virtual void Dispose(Boolean disposing)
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
        #endregion Dispose
    }
}
