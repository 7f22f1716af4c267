/*
 * Keeps one connection pair to a peer. Connect or Listen must run first to fill the send and
 * receive TcpClients, and only then Start, because both worker threads exit at once if their
 * client is null or not connected. Request puts an object in the shared lxRequests list and polls
 * its State. SendServer writes every entry that is not yet Requested. ReceiveServer matches each
 * incoming message to an entry by ID, or treats it as a new incoming request. The list is guarded
 * by its own lock, and the bRunning flag ends every loop.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace SyriNex.Network
{
    public class Server : IDisposable
    {
        /// <summary>
        /// Each event starts with an empty handler, so the Invoke calls below never need a null
        /// check even when no one has subscribed.
        /// </summary>
        public event EventHandler<string> Log = (x, _) => { };
        public event EventHandler<Request> ReceivedRequest = (x, _) => { };
        public event EventHandler<Request> ReceivedResponse = (x, _) => { };
        public event Action<Exception> UnexpectedErrorOccurred = x => { };

        public IPAddress RemoteAddress { get; set; }

        /// <summary>
        /// The pause, in milliseconds, each worker loop takes before its next pass over the send
        /// queue or the next read.
        /// </summary>
        public int RequestCheckInterval { get; set; } = 15;

        public bool IsConnected { get; private set; }
        public bool IsListening { get; private set; }

        /// <summary>
        /// Set by Connect or Listen and read by the worker threads; the send loop writes only
        /// through SendRemoteClient and the receive loop reads only from ReceiveRemoteClient.
        /// </summary>
        TcpClient SendRemoteClient;
        TcpClient ReceiveRemoteClient;
        readonly int iRemoteSenderPort;
        readonly int iRemoteReceiverPort;

        Thread SenderServerThread;
        Thread ReceiverServerThread;
        /// <summary>
        /// Holds both outgoing requests waiting for a reply and incoming requests added by
        /// ReceiveServer; every access here locks on the list itself.
        /// </summary>
        readonly List<Request> lxRequests = new List<Request>();

        /// <summary>
        /// Set to false only in Stop and Dispose and never set back to true, so after a stop a
        /// later Start finds the loops already finished.
        /// </summary>
        bool bRunning = true;
        Stopwatch xWatch = new Stopwatch();

        #region Constructors
        /// <summary>
        /// The two port numbers are bound by Listen as its send and receive ports; Connect dials
        /// them the other way round, so it receives on the listener's sender port.
        /// </summary>
        public Server (IPAddress xAddress, int RemoteSenderPort = 60101, int RemoteReceiverPort = 60100)
        {
            try
            {
                RemoteAddress = xAddress;
                iRemoteSenderPort = RemoteSenderPort;
                iRemoteReceiverPort = RemoteReceiverPort;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The finalizer calls the same path as Dispose; disposedValue makes a second call do
        /// nothing.
        /// </summary>
        ~Server()
        {
            Dispose();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Does nothing while Listen is running. The work waits synchronously on the inner task, so
        /// the method returns only after both connects have succeeded or failed, and failures are
        /// reported through UnexpectedErrorOccurred instead of thrown.
        /// </summary>
        public async Task Connect()
        {
            if (IsListening) return;

            try
            {
                Task.Run(() =>
                {
                    try
                    {
                        SendRemoteClient = new TcpClient();
                        SendRemoteClient.Connect(RemoteAddress, iRemoteReceiverPort);

                        ReceiveRemoteClient = new TcpClient();
                        ReceiveRemoteClient.Connect(RemoteAddress, iRemoteSenderPort);

                        // IsConnected is true only when both sockets report Connected; if the
                        // first Connect throws, the second client is never created.
                        if (SendRemoteClient.Connected && ReceiveRemoteClient.Connected)
                        {
                            IsConnected = true;
                        }
                        else
                        {
                            IsConnected = false;
                        }
                    }
                    catch (Exception xEx)
                    {
                        UnexpectedErrorOccurred.Invoke(xEx);
                    }
                }).Wait();
            }
            catch (Exception xEx)
            {
                UnexpectedErrorOccurred.Invoke(xEx);
            }
        }
        /// <summary>
        /// Accepts one connection on each port. It is kept only when both come from RemoteAddress;
        /// otherwise it keeps accepting until a valid pair arrives or listening is stopped.
        /// </summary>
        public async Task Listen()
        {
            if (IsListening) return;
            // Setting the flag before the task starts makes a second Listen call return at once.
            IsListening = true;

            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        Log.Invoke(this, "Starting listener...");
                        // Binding to IPAddress.Any accepts connections on every local interface;
                        // the address check below does the filtering.
                        TcpListener xSendListener = new TcpListener(IPAddress.Any, iRemoteSenderPort);
                        TcpListener xReceiveListener = new TcpListener(IPAddress.Any, iRemoteReceiverPort);

                        try
                        {
                            xSendListener.Start();
                            xReceiveListener.Start();

                            Log.Invoke(this, "Listener started");

                            // A valid pair leaves this loop through break. Stop or IsListening
                            // being cleared ends it through the return in the polling loop.
                            while (bRunning)
                            {
                                Task<TcpClient> t1 = xSendListener.AcceptTcpClientAsync();
                                Task<TcpClient> t2 = xReceiveListener.AcceptTcpClientAsync();

                                IsListening = true;
                                // Polls every 5 ms until both accepts finish, so Stop still
                                // ends a listen where only one port was reached.
                                while (!t1.IsCompleted || !t2.IsCompleted)
                                {
                                    Task.Delay(5).Wait();
                                    if (!bRunning || !IsListening)
                                    {
                                        try
                                        {
                                            xSendListener.Stop();
                                            xReceiveListener.Stop();
                                        }
                                        catch (Exception x)
                                        {
                                            // An Interrupted socket error while stopping is
                                            // treated as a normal end; any other error is rethrown
                                            // to the catch below.
                                            if (x is SocketException sEx && sEx.SocketErrorCode == SocketError.Interrupted)
                                            {
                                                return;
                                            }
                                            else
                                            {
                                                throw;
                                            }
                                        }
                                        IsListening = false;
                                        return;
                                    }
                                }

                                Log.Invoke(this, "Found clients...");
                                IPEndPoint xSendEndPoint = t1.Result.Client.RemoteEndPoint as IPEndPoint;
                                IPEndPoint xReceiveEndPoint = t2.Result.Client.RemoteEndPoint as IPEndPoint;
                                // Example: a pair where the send side comes from RemoteAddress but
                                // the receive side from another host is rejected, and a fresh pair
                                // of accepts starts.
                                if (xSendEndPoint.Address.Equals(RemoteAddress) && xReceiveEndPoint.Address.Equals(RemoteAddress))
                                {
                                    SendRemoteClient = t1.Result;
                                    ReceiveRemoteClient = t2.Result;
                                    IsConnected = true;
                                    Log.Invoke(this, "Clients are valid");
                                    break;
                                }

                                t1.Result.Close();
                                t2.Result.Close();
                                IsConnected = false;
                                Log.Invoke(this, "Clients are invalid");
                                continue;
                            }

                            IsListening = false;
                            Log.Invoke(this, "Stopped listening");
                        }
                        catch (Exception x)
                        {
                            IsListening = false;
                            UnexpectedErrorOccurred.Invoke(x);
                        }
                        finally
                        {
                            // Stop is called here again even after a successful pair, so no new
                            // connections are taken after Listen returns; the accepted clients
                            // stay open.
                            xSendListener.Stop();
                            xReceiveListener.Stop();
                        }
                    }
                    catch (Exception x)
                    {
                        UnexpectedErrorOccurred.Invoke(x);
                    }
                });
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Both threads take their client at the moment they begin their loop, so calling this
        /// before a connection exists ends them at once.
        /// </summary>
        public void Start()
        {
            try
            {
                SenderServerThread = new Thread(SendServer);
                ReceiverServerThread = new Thread(ReceiveServer);

                Log.Invoke(this, "Starting server...");

                SenderServerThread.Start();
                ReceiverServerThread.Start();

                Log.Invoke(this, "Server started");
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Clearing bRunning lets both worker loops and any waiting Request calls finish on their
        /// next check; the sockets remain open until Dispose.
        /// </summary>
        public void Stop()
        {
            try
            {
                Log.Invoke(this, "Stopping server...");
                bRunning = false;

                if (lxRequests?.Count > 0)
                {
                    lxRequests.RemoveRange(0, lxRequests.Count);
                }

                Log.Invoke(this, "Server stopped");
            }
            catch
            {
                throw;
            }
        }

        public async Task<Request> Request(string sRequest)
        {
            try
            {
                Request xRequest = new Request(sRequest);
                await Request(xRequest);

                return xRequest;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// The same object is returned after ReceiveServer has written the reply fields into it, or
        /// after the server stops, in which case State is still NotSent or Requested.
        /// </summary>
        public async Task<Request> Request(Request xRequest)
        {
            try
            {
                xRequest.IsRequest = true;
                lock (lxRequests)
                {
                    lxRequests.Add(xRequest);
                }

                await Task.Run(() =>
                {
                    bool bCheck()
                    {
                        // Any state other than NotSent or Requested ends the wait; ReceiveServer
                        // sets Successful when the matching reply arrives.
                        return ((xRequest.State == RequestState.NotSent || xRequest.State == RequestState.Requested) 
                            && bRunning);
                    }

                    while (bCheck())
                    {
                        Task.Delay(10).Wait();
                    }
                });

                return xRequest;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Every pass locks the list for the whole send, so Request and ReceiveServer wait while
        /// messages are being written.
        /// </summary>
        private void SendServer()
        {
            try
            {
                while (bRunning && (SendRemoteClient != null && SendRemoteClient.Connected))
                {
                    Thread.Sleep(RequestCheckInterval);
                    lock (lxRequests)
                    {
                        foreach (Request xRequest in lxRequests)
                        {
                            if (xRequest.State != RequestState.Requested)
                            {
                                // An entry is written once and then marked Requested, so later
                                // passes skip it until its state changes again.
                                SimpleNetworking.Send(SendRemoteClient.GetStream(), xRequest.ToJson());
                                xRequest.State = RequestState.Requested;
                            }
                        }
                        // Answers to incoming requests are sent once and then dropped.
                        lxRequests.RemoveAll(x => !x.IsRequest);
                    }
                }
            }
            catch (Exception xEx)
            {
                UnexpectedErrorOccurred.Invoke(xEx);
            }
        }
        /// <summary>
        /// Each read message is handled on its own thread-pool task so the loop can go straight
        /// back to reading, and replies may be handled out of order.
        /// </summary>
        private void ReceiveServer()
        {
            try
            {
                while (bRunning && (ReceiveRemoteClient != null && ReceiveRemoteClient.Connected))
                {
                    try
                    {
                        Thread.Sleep(RequestCheckInterval);
                        // Empty or whitespace-only results are skipped, so this loop keeps polling
                        // at RequestCheckInterval.
                        string sResponse = SimpleNetworking.ReceiveString(ReceiveRemoteClient.GetStream(), true, 100);
                        if (string.IsNullOrWhiteSpace(sResponse)) continue;

                        Task.Run(() =>
                        {
                            try
                            {
                                Request xRequest = JsonConvert.DeserializeObject<Request>(sResponse);
                                Request xFind = null;

                                lock (lxRequests)
                                {
                                    // The found entry is taken out of the list under the same
                                    // lock, before it is changed, so SendServer cannot send it again
                                    // and set it back to Requested; its change to Successful frees
                                    // the matching Request call.
                                    xFind = lxRequests.Find(x => x.ID == xRequest.ID);
                                    lxRequests.Remove(xFind);
                                }

                                if (xFind != null)
                                {
                                    // Only Response, ResponseType, IsRequest and State are copied;
                                    // the caller keeps its own object with its original ID and
                                    // content.
                                    xFind.Response = xRequest.Response;
                                    xFind.ResponseType = xRequest.ResponseType;
                                    xFind.IsRequest = false;
                                    xFind.State = RequestState.Successful;

                                    // The handler receives the deserialized message, not the
                                    // caller's queued object.
                                    ReceivedResponse.Invoke(this, xRequest);
                                }
                                else
                                {
                                    // A message with an unknown ID is raised to handlers first and
                                    // queued afterwards as the answer, so SendServer sends it on a
                                    // later pass and then drops it.
                                    xRequest.IsRequest = true;
                                    ReceivedRequest.Invoke(this, xRequest);
                                    xRequest.IsRequest = false;

                                    lock (lxRequests)
                                    {
                                        lxRequests.Add(xRequest);
                                    }
                                }
                            }
                            catch (Exception xEx)
                            {
                                UnexpectedErrorOccurred.Invoke(xEx);
                            }
                        });
                    }
                    catch (Exception xEx)
                    {
                        UnexpectedErrorOccurred.Invoke(xEx);
                    }
                }
            }
            catch (Exception xEx)
            {
                UnexpectedErrorOccurred.Invoke(xEx);
            }
        }
        #endregion

        #region IDisposable Support
        bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Clearing bRunning ends the worker loops; disposing the clients also causes a blocked
        /// read or write on them to fail, and that failure is reported through
        /// UnexpectedErrorOccurred.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                bRunning = false;

                SendRemoteClient?.Dispose();
                ReceiveRemoteClient?.Dispose();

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
