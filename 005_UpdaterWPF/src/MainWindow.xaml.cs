/*
 * Runs an updater window that checks the local files, connects over TCP to a fixed update server,
 * agrees on a branch and a file count through string headers split on "%$%", then receives files
 * on a second connection and starts the updated program once the count of pending files reaches
 * zero. The constructor wires the client events and a one-second speed timer, then runs
 * DoServerUpdate on a background task. That task blocks on m_xBranchInfoSetEvent until
 * ClientProtocol_ReceivedData stores the branch reply and sets the event. If the server path
 * fails, DoDriveUpdate downloads a per-branch zip over HTTP, backs up matching local files,
 * extracts the archive and starts the program. Errors go to UpdaterLog.txt and to an on-screen log
 * control that is created by reflection and driven through dynamic calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using SyriNex.Core;
using SyriNex.Network;
using SyriNex.Network.Protocols;
using Newtonsoft.Json;

namespace UpdaterWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Protocol client built in the constructor. It is disposed either when the last expected
        /// file finishes or in _StartBot.
        /// </summary>
        NetProtocolBaseV2 m_xClient;

        /// <summary>
        /// Log control created by reflection and typed dynamic, so AddEntry, MaxEntryCount and
        /// Dispatcher are bound at run time. Status and error messages from both update paths are
        /// written to it.
        /// </summary>
        dynamic m_xLog;
        /// <summary>
        /// Error status enum value for log entries, resolved lazily in _WriteExceptionToLog. Null
        /// or the enum's zero value means it has not been looked up yet.
        /// </summary>
        dynamic m_eCryLogErrorStatus;

        /// <summary>
        /// Bytes-received-per-second counter for the first network interface. Only the fallback
        /// path sets it, and only Timer_Tick reads it.
        /// </summary>
        PerformanceCounter performanceCounterRecieved;
        /// <summary>
        /// Runs on the UI thread and shows the bytes counted in lProgress once a second. It is
        /// stopped when the last file finishes.
        /// </summary>
        System.Windows.Threading.DispatcherTimer xNetworkSpeedTimer;

        /// <summary>
        /// Holds up to ten per-second byte counts, so the displayed speed is a moving average
        /// rather than a single noisy sample.
        /// </summary>
        RingBuffer<double> axProgress = new RingBuffer<double>(10);

        /// <summary>
        /// Serializes file appends and log entries in _WriteExceptionToLog. Monitor locks are
        /// reentrant, so the recursive call for inner exceptions does not deadlock on the same
        /// thread.
        /// </summary>
        object m_xLogLockObject = new object();

        string sDefaultDNS = UpdaterProperties.m_sServer;
        const int iDefaultPort = 61321;

        /// <summary>
        /// Starts unset. ClientProtocol_ReceivedData sets it when a string "update%$%branch" reply
        /// arrives, and DoServerUpdate waits on it, resetting it before it sends data a second
        /// time.
        /// </summary>
        ManualResetEvent m_xBranchInfoSetEvent = new ManualResetEvent(false);
        string m_sBranchInfo = "";

        /// <summary>
        /// Set when the branch reply's reserved field starts with "compressed". Each finished file
        /// is then treated as a zip archive, extracted and deleted.
        /// </summary>
        bool m_bBranchCompressed = false;
        /// <summary>
        /// Text after the first '|' in the branch reply's reserved field. When it is empty,
        /// _StartBot picks an executable by checking which files exist.
        /// </summary>
        string m_sStartUpFile = "";
        FileManager m_xFileManager = new FileManager();

        /// <summary>
        /// Bytes counted by Client_DataTransfer since the last timer tick. ProgressTimer_Tick reads
        /// it and resets it to zero.
        /// </summary>
        long lProgress = 0;

        /// <summary>
        /// Files still expected from the server. It is set from the "filescount" reply and
        /// decremented once per finished file under m_xTotalFilesLock; reaching zero or less starts
        /// the program.
        /// </summary>
        long m_lTotalFiles = 0;
        object m_xTotalFilesLock = new object();

        Queue<FileDataV2> m_lxFiles = new Queue<FileDataV2>();

        public MainWindow()
        {
            //Create log
            try
            {
                //Check for double updater
                Process[] lxUpdater = Process.GetProcessesByName("Updater");
                // The name lookup also finds this process, so a length above one means another
                // instance is running. Environment.Exit ends the process at once, without closing
                // windows.
                if (lxUpdater.Length > 1)
                {
                    MessageBox.Show("There is already running an instance of the Updater, running multiple at the same time can cause unexpected behaviour. This instance will now exit.");
                    Environment.Exit(0);
                }

                //wait for assemblies
                while (!App.bReady)
                {
                    // Polls every 10 ms until App.bReady is set, blocking the UI thread while it
                    // waits, because the log control below is created from an assembly held by the
                    // Assemblys class.
                    Task.Delay(10).Wait();
                }

                // Dispatcher processing is suspended while the window and log control are built,
                // so no queued layout or input work runs against half-built controls.
                using (Dispatcher.DisableProcessing())
                {
                    //load gui components
                    InitializeComponent();

                    Title = string.Format("Updater ver. {0}", Assembly.GetExecutingAssembly().GetName().Version);

                    //Add logger
                    this.m_xLog = Activator.CreateInstance(Assemblys.xSyriNexWPF.GetType("SyriNex.WPF.CryProgressionLog")) as UserControl;
                    this.MainGrid.Children.Add(m_xLog);
                    this.MainGrid.SetValue(Grid.RowProperty, 1);
                    this.m_xLog.MaxEntryCount = 100;
                    this.m_xLog.AddEntry("Info", "Update on project " + UpdaterProperties.m_sProject);
                    this.m_xLog.AddEntry("Info", "Your Updater Branch is " + UpdaterProperties.m_sBranch);
                }

                //Set server connection data
                IPAddress[] xaIP = Dns.GetHostAddresses(sDefaultDNS);
                // Only the first resolved address is used. An empty result goes to the catch
                // below, which logs it and shows a message; no update is started in that case.
                if (xaIP.Length == 0) throw new Exception("Could not find the given ip/dns");

                IPEndPoint xEndpoint = new IPEndPoint(xaIP[0], iDefaultPort);

                ProtocolSettings.CallDataTransfer = true;

                // All handlers are attached before Connect is called, so no reply or transfer
                // event can arrive unhandled.
                m_xClient = new NetProtocolBaseV2(xEndpoint, ENetProtocol.MD_TCP_STRING_BASE, "");
                m_xClient.DataTransfer += Client_DataTransfer;
                m_xClient.ReceivedData += ClientProtocol_ReceivedData;
                m_xClient.Disconnected += ClientProtocol_Disconnected;
                m_xClient.UnexpectedException += ClientProtocol_UnexpectedException;
                m_xClient.StartedFileTransmission += ClientProtocol_StartedFileTransmission;
                m_xClient.FinishedFileTransmission += ClientProtocol_FinishedFileTransmission;

                // Background priority, and Tick is raised on the UI thread, so ProgressTimer_Tick
                // can set UpdateTextBlock without marshalling.
                xNetworkSpeedTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background);
                xNetworkSpeedTimer.Interval = TimeSpan.FromSeconds(1);
                xNetworkSpeedTimer.Tick += ProgressTimer_Tick;
                xNetworkSpeedTimer.Start();

                // The update runs off the UI thread, so the blocking waits in DoServerUpdate and
                // the download polling do not freeze the window. Exceptions that escape
                // DoServerUpdate lead to one more attempt through DoDriveUpdate; if that also
                // throws, only a message box is shown.
                Task.Run(() =>
                {
                    try
                    {
                        DoServerUpdate();
                    }
                    catch
                    {
                        try
                        {
                            this.m_xLog.AddEntry("Info", "Error using the main update method, trying to use the fallback.");
                            DoDriveUpdate();
                        }
                        catch
                        {
                            MessageBox.Show("Error using fallback update method, please try again later.");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // If writing the log fails (for example because m_xLog was never created), that
                // failure is shown first. The original exception is shown in either case.
                try
                {
                    _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                }
                catch (Exception fatalExceptin)
                {
                    MessageBox.Show(fatalExceptin.ToString(), "Updater");
                }

                MessageBox.Show(ex.ToString(), "Updater");
            }
        }

        #region Events

        /// <summary>
        /// Receives exceptions raised inside the protocol client and records them in the file and
        /// on-screen logs. If logging itself fails, a message box is the last resort.
        /// </summary>
        private void ClientProtocol_UnexpectedException(Exception ex)
        {
            try
            {
                _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        private void ClientProtocol_Disconnected(IPEndPoint IP)
        {
            try
            {
                this.m_xLog.AddEntry("Info", "Server closed the connection");
            }
            catch (Exception ex)
            {
                _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Creates one log entry per incoming file and stores it in xFileData.Tag, so later
        /// progress events can move that entry's bar. Tag, Maximum and Value are set on the entry's
        /// own dispatcher because the entry is a UI element.
        /// </summary>
        private void ClientProtocol_StartedFileTransmission(FileDataV2 xFileData)
        {
            try
            {
                dynamic xEntry = this.m_xLog.AddEntry("Receiving", "Receiving " + xFileData.Name);

                xEntry.Dispatcher.Invoke(new Action(() =>
                {
                    xFileData.Tag = xEntry;
                    xEntry.Maximum = xFileData.Size;
                    xEntry.Value = xFileData.TransmissionProgress;
                }));

                xFileData.TotalProgressChanged += FileData_Progress;

                // A file that is already complete when its transmission starts gets no progress
                // updates. The handler is detached again and the bar is filled immediately.
                if (xFileData.TransmissionProgress == xFileData.Size)
                {
                    xFileData.TotalProgressChanged -= FileData_Progress;

                    Dispatcher.Invoke(() =>
                    {
                        xEntry.Value = xFileData.Size;
                    });
                }
            }
            catch (Exception ex)
            {
                _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Throttles bar updates: Value is written only once at least 250000 bytes have arrived
        /// since the last written value, or once the file is complete. For example, with 500000
        /// last written, 700000 is skipped and 760000 is written.
        /// </summary>
        private void FileData_Progress(FileDataV2 xFileData, long iTransMitted)
        {
            try
            {
                if ((iTransMitted - xFileData.Tag?.Value) >= 250000 || (iTransMitted >= xFileData.Size))
                {
                    xFileData.Tag.Value = iTransMitted;
                }
            }
            catch (Exception ex)
            {
                // The false flag keeps these frequent progress failures out of the visible log;
                // they are written only to the file.
                _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex, false);
            }
        }

        /// <summary>
        /// Marks a file complete, moves the overall bar forward one step and, when this was the
        /// last expected file, shuts down the client and starts the updated program.
        /// </summary>
        private void ClientProtocol_FinishedFileTransmission(FileDataV2 xFileData)
        {
            try
            {
                if (xFileData != null)
                {
                    if (xFileData.Tag != null)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            xFileData.Tag.Value = xFileData.Size;
                        });
                    }

                    // Detaching the handler and clearing Tag means the file data no longer refers
                    // to the UI entry after completion.
                    xFileData.TotalProgressChanged -= FileData_Progress;
                    xFileData.Tag = null;
                }

                // BeginInvoke does not block the receiving thread. With Maximum equal to the file
                // count, each file adds one step; for example, 3 of 12 shows "25.00%".
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    TotalProgressbar.Value += 1;
                    TotalProgressTextBlock.Text = ((TotalProgressbar.Value / TotalProgressbar.Maximum) * 100).ToString("0.00") + "%";
                }));

                //Start bot if all files are transfered
                Console.WriteLine(m_lTotalFiles);
                // The lock makes extraction, the decrement and the zero check one step, so two
                // files finishing at the same time cannot both start the program or both miss the
                // zero.
                lock (m_xTotalFilesLock)
                {
                    if (m_bBranchCompressed)
                    {
                        // The received file is treated as an archive, unpacked into the updater
                        // folder and then removed, so only its contents remain.
                        _ExtractZIP(UpdaterProperties.m_sUpdaterPath + xFileData.RelativePath);
                        File.Delete(UpdaterProperties.m_sUpdaterPath + xFileData.RelativePath);
                    }

                    // Pre-decrement: with one file remaining the count becomes 0 and the launch
                    // runs. Using <= also covers a count that has already gone below zero.
                    if (--m_lTotalFiles <= 0)
                    {
                        m_xClient.Dispose();
                        xNetworkSpeedTimer.Stop();
                        UpdateTextBlock.Dispatcher.BeginInvoke((Action)(() => { UpdateTextBlock.Text = "0"; }));

                        this.m_xLog.AddEntry("Info", "Finished update..." + Environment.NewLine + "Starting " + this.m_sStartUpFile + "...");
                        _StartBot();
                    }
                }
            }
            catch (Exception ex)
            {
                _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Dispatches server messages by header. "file..." headers are handled by
        /// CheckForProtocolHeader first. Other headers are split on "%$%", so
        /// "update%$%need%$%client data" becomes ["update","need","client data"] and is routed
        /// through the nested switches.
        /// </summary>
        private void ClientProtocol_ReceivedData(IPEndPoint IP, string sHeader, dynamic xData, string sReserved, string sType)
        {
            try
            {
                //Split the header into parts
                (bool bSucc, string[] asRequestParts) = TrySeperateRequest(sHeader);

                // The split fails only when it throws, which happens for a null header; such
                // messages are dropped.
                if (!bSucc)
                {
                    //No seperation worked, wrong request
                    return;
                }

                // File-channel headers use "$" as the separator, not "%$%", so they pass the split
                // as a single part and must be caught here before the switch.
                if (CheckForProtocolHeader(sHeader, xData, sReserved, sType))
                    return;
                //Check if update can be served according to the request
                switch (asRequestParts[0])
                {
                    case "update":
                        // A header that is only "update" makes this index throw. The catch at the
                        // end logs it and the message is ignored.
                        switch (asRequestParts[1])
                        {
                            case "need":
                                //Client wants to update, check if update intended
                                switch (asRequestParts[2])
                                {
                                    case "client data":
                                        {
                                            // Sends the file manager's public state, as JSON, in
                                            // reply to the server's request for client data. The
                                            // same JSON is also appended to UpdaterLog.txt.
                                            string sValue = JsonConvert.SerializeObject(this.m_xFileManager);
                                            File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", sValue + Environment.NewLine);
                                            this.m_xClient.Send("update%$%user data", sValue, "");
                                        }
                                        break;
                                }
                                break;

                            case "branch":
                                // Only string replies are accepted. Any other type is ignored, and
                                // the waiting DoServerUpdate keeps blocking until its timeout.
                                if (sType == "string")
                                {
                                    //Client requested update, a branch info is send back
                                    m_sBranchInfo = xData;

                                    //Save bot and updater
                                    if (!string.IsNullOrWhiteSpace(sReserved))
                                    {
                                        // For example, reserved "compressed|App.exe" sets the
                                        // compressed flag and the start-up file "App.exe". Only
                                        // values[1] is kept, so "a|b|c" yields "b".
                                        if (sReserved.StartsWith("compressed"))
                                            m_bBranchCompressed = true;

                                        //Save start up file
                                        if (sReserved.Contains("|"))
                                        {
                                            string[] values = sReserved.Split('|');
                                            m_sStartUpFile = values[1];
                                        }
                                    }

                                    //Release thread
                                    m_xBranchInfoSetEvent.Set();
                                }
                                break;

                            case "transfer":

                                //Client can start transfer, files are behind the connection
                                if (asRequestParts.Length == 3 && asRequestParts[2] == "filescount")
                                {
                                    if (sType == "long")
                                    {
                                        // The server's count replaces the current value. Each
                                        // later finished file decrements it in
                                        // ClientProtocol_FinishedFileTransmission.
                                        m_lTotalFiles = xData;

                                        Client_Log("Filecount: " + m_lTotalFiles.ToString());

                                        // Maximum equals the file count, so each finished file
                                        // moves the overall bar one step.
                                        TotalProgressbar.Dispatcher.Invoke(() => TotalProgressbar.Maximum = xData);
                                    }

                                    lock (m_xTotalFilesLock)
                                    {
                                        // With no files to receive, the program is started right
                                        // away; _StartBot ends the process through
                                        // Environment.Exit.
                                        if (m_lTotalFiles == 0)
                                        {
                                            Client_Log("files 0");
                                            _StartBot();
                                        }
                                    }

                                    // Asks the server for the file connection. The reply
                                    // "file$connection$out", carrying the port, is handled in
                                    // CheckForProtocolHeader.
                                    this.m_xClient.Send("file$connection$in", "requesting outgoing connection", "");
                                }
                                break;
                        }
                        break;

                    // Recognized header with no action, like "permanent" and any unknown first
                    // part.
                    case "chglog":
                        break;

                    case "permanent":
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
            }
        }

        #endregion

        #region NetworkMethods

        /// <summary>
        /// Splits on "%$%" and drops empty pieces, so "update%$%%$%branch" gives two parts. It
        /// returns (false, null) only when Split throws, which happens for a null header.
        /// </summary>
        private (bool bSucceeded, string[] asParts) TrySeperateRequest(string sRequestHeader)
        {
            try
            {
                string[] asRequestParts = sRequestHeader.Split(new string[] { "%$%" }, StringSplitOptions.RemoveEmptyEntries);
                return (true, asRequestParts);
            }
            catch (Exception ex)
            {
                _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return (false, null);
            }
        }

        /// <summary>
        /// Returns true only for a "file$connection$out" header with long data. In that case it
        /// opens the file-receiving connection to the server's address on the port given in xData;
        /// for example, 61400 connects to that server address on port 61400. Any other header
        /// returns false and continues to the normal switch.
        /// </summary>
        private bool CheckForProtocolHeader(string sHeader, dynamic xData, string sReserved, string sType)
        {
            try
            {
                //Client data transger
                if (sHeader.StartsWith("file"))
                {
                    // A header with exactly two parts, such as "file$connection", passes this
                    // check. The index [2] below then throws, and the exception is rethrown to
                    // ClientProtocol_ReceivedData's catch.
                    string[] asRequestParts = sHeader.Split(new string[] { "$" }, StringSplitOptions.RemoveEmptyEntries);
                    if (asRequestParts.Count() < 2)
                        return false;

                    if (asRequestParts[1] == "connection")
                    {
                        switch (asRequestParts[2])
                        {
                            case "out":
                                if (sType == "long")
                                {
                                    // If m_sUpdaterPath ends in a separator, as its use as a
                                    // prefix elsewhere requires, this gives the folder itself; for
                                    // example, "C:\App\" becomes "C:\App".
                                    string sDir = Path.GetDirectoryName(UpdaterProperties.m_sUpdaterPath);
                                    // xData is dynamic; it is cast to long, then narrowed to int
                                    // for the port.
                                    this.m_xClient.ReceiveFilesConnector(new IPEndPoint(this.m_xClient.Address.Address, (int)(long)xData), sDir);
                                    return true;
                                }
                                break;
                        }
                    }
                }

                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Connects the already-configured client, fills the log bar on success and starts
        /// listening. On failure it logs the error and rethrows, so DoServerUpdate falls back to
        /// DoDriveUpdate.
        /// </summary>
        void Connect(string sIP, int iPort)
        {
            try
            {
                try
                {
                    dynamic xEntry = this.m_xLog.AddEntry("Connect", "Connecting to server updates.example...");
                    xEntry.Maximum = 100;
                    m_xClient.Connect(null, 1500, 90); // Connect to server

                    //Check if connection could be established successfully
                    if (this.m_xClient.Connected == false)
                        throw new IOException("Could not establish a connection to the server");

                    xEntry.Value = 100;

                    // Listening starts only after a confirmed connection. From then on, server
                    // replies arrive through ClientProtocol_ReceivedData on other threads.
                    m_xClient.Listen(15, 90); // Receive data from server
                }
                catch (Exception ex)
                {
                    try
                    {
                        _WriteExceptionToLog(System.Reflection.MethodBase.GetCurrentMethod(), ex);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.ToString(), "Updater");
                    }

                    this.m_xLog.AddEntry("Error", ex.Message);
                    throw ex;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the server update in order: scan local files, connect, request an update, wait for
        /// the branch state, optionally switch to STABLE, then request the transfer. The transfer
        /// itself continues through the event handlers. Any exception here leads to DoDriveUpdate.
        /// </summary>
        private void DoServerUpdate()
        {
            try
            {
                try
                {
                    Client_Log("Checking local files...");

                    // Runs before connecting, so the file manager's state is ready when the server
                    // asks for client data.
                    m_xFileManager.GetFiles();

                    string sIP = sDefaultDNS;
                    int iPort = iDefaultPort;

                    Connect(sIP, iPort);

                    //Start update request
                    m_xClient.Send("update", "Requesting update", "");

                    // Waits up to 150000 ms (150 s) for ClientProtocol_ReceivedData to deliver the
                    // branch reply.
                    if (!m_xBranchInfoSetEvent.WaitOne(150000))
                        throw new Exception("Server did not respond");

                    if (!string.IsNullOrWhiteSpace(m_sBranchInfo))
                    {
                        switch (m_sBranchInfo)
                        {
                            case "online":
                                break;

                            case "offline":
                                Client_Log("The branch you are requesting seems to be offline");

                                // STABLE has no further fallback branch, so this exception goes
                                // straight to the catch below, which starts the drive update.
                                if (m_xFileManager.Branch == "STABLE")
                                    throw new Exception("The branch requested is STABLE and seems to be offline");

                                if (MessageBox.Show("The branch you requested is offline, do you want to use the fallback stable branch instead?",
                                                    "Information",
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Information,
                                                    MessageBoxResult.Yes) == MessageBoxResult.Yes)
                                {
                                    m_xFileManager.Branch = "STABLE";

                                    //Send file meta to server
                                    string sValue = Newtonsoft.Json.JsonConvert.SerializeObject(m_xFileManager);
                                    File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", sValue + Environment.NewLine);
                                    // The event is reset before sending, so only the reply to this
                                    // second request releases the wait, not the reply already
                                    // received.
                                    m_xBranchInfoSetEvent.Reset();
                                    m_xClient.Send("update%$%user data", sValue, "");

                                    if (!m_xBranchInfoSetEvent.WaitOne(15000))
                                        throw new Exception("Server did not respond");
                                }
                                else
                                {
                                    // Closing is marshalled to the UI thread. The method returns
                                    // without requesting a transfer, so no files are received.
                                    Dispatcher.Invoke(() => Application.Current.MainWindow.Close());
                                    return;
                                }
                                break;

                            default:
                                // An unknown state is only logged; the flow still goes on to
                                // request the transfer.
                                Client_Log("The state of the branch can not be determint");
                                break;
                        }
                    }
                    else
                    {
                        throw new Exception("The state of the branch can not be determint");
                    }

                    // After this request, the server's "filescount" reply drives the rest of the
                    // update through ClientProtocol_ReceivedData.
                    this.m_xClient.Send("update%$%transfer", "Requesting file transfer", "");
                }
                catch (Exception ex)
                {
                    // Every failure on the server path, including a timeout, is logged and handed
                    // to the fallback. Exceptions from DoDriveUpdate propagate to the task in the
                    // constructor.
                    Client_Log(ex.ToString());
                    DoDriveUpdate();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unpacks one received archive into the updater folder, whatever folder the archive itself
        /// is in, overwriting existing files. The directory listing is only checked for being
        /// non-empty. Because it includes the archive itself, the check passes whenever the archive
        /// is in its folder.
        /// </summary>
        private void _ExtractZIP(string sFullPath)
        {
            try
            {
                string[] asLocalFiles = Directory.GetFiles(Path.GetDirectoryName(sFullPath));
                using (ZipArchive xArchive = ZipFile.OpenRead(sFullPath))
                {
                    if (asLocalFiles.Length != 0)
                    {
                        //Try to replace old file with new one, if !executing
                        foreach (ZipArchiveEntry xEntry in xArchive.Entries)
                        {
                            // Removes the entry name to leave its folder part; for example,
                            // "lib/x.dll" with name "x.dll" gives "lib/", which is created when
                            // missing.
                            string sM = xEntry.FullName.Replace(xEntry.Name, "");
                            if (!string.IsNullOrWhiteSpace(sM) && !Directory.Exists(_GetExtractPath(UpdaterProperties.m_sUpdaterPath, sM)))
                                Directory.CreateDirectory(_GetExtractPath(UpdaterProperties.m_sUpdaterPath, sM));

                            // The root-level "Updater.exe" entry is never written. Entries ending
                            // in "/" are folders and are only created; all other entries overwrite
                            // existing files.
                            if (xEntry.FullName != "Updater.exe" && xEntry.FullName.EndsWith("/") == false)
                                xEntry.ExtractToFile(_GetExtractPath(UpdaterProperties.m_sUpdaterPath, xEntry.FullName), true);
                            else if (xEntry.FullName.EndsWith("/"))
                                Directory.CreateDirectory(_GetExtractPath(UpdaterProperties.m_sUpdaterPath, xEntry.FullName));

                            this.m_xLog.AddEntry("Info", "Updated " + xEntry.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is wrapped, with the original as the inner exception, and thrown to
                // ClientProtocol_FinishedFileTransmission's catch.
                throw new Exception("Error decompressing zip", ex);
            }
        }

        /// <summary>
        /// Throws an IOException when the entry resolves outside the base folder, and otherwise
        /// returns base plus entry as given, not normalized. For example, base "C:\App\" has root
        /// "C:\App". "lib/a.dll" resolves to "C:\App\lib\a.dll" and is accepted, while "..\a.dll"
        /// resolves to "C:\a.dll" and throws.
        /// </summary>
        private static string _GetExtractPath(string sBasePath, string sEntryName)
        {
            // Appending "x" before taking the directory name yields the folder itself, whether or
            // not the base ends in a separator.
            string sRoot = Path.GetDirectoryName(Path.GetFullPath(sBasePath + "x"));
            string sRootWithSeparator = sRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) ? sRoot : sRoot + Path.DirectorySeparatorChar;
            string sTarget = Path.GetFullPath(sBasePath + sEntryName);

            // The comparison ignores case, matching Windows file system paths. A target equal to
            // the root folder is also accepted, so an entry that resolves to the base folder
            // itself does not throw.
            if (!sTarget.StartsWith(sRootWithSeparator, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(Path.TrimEndingDirectorySeparator(sTarget), Path.TrimEndingDirectorySeparator(sRoot), StringComparison.OrdinalIgnoreCase))
                throw new IOException("Zip entry " + sEntryName + " lies outside of " + sRoot);

            return sBasePath + sEntryName;
        }

        /// <summary>
        /// Fallback path: optionally set up a speed display, end the listed helper processes,
        /// download the zip for the current branch, replace local files from it and start the
        /// program. Errors in the download or apply steps go to UpdaterLog.txt and a message box,
        /// are not rethrown, and leave the program unstarted.
        /// </summary>
        private void DoDriveUpdate()
        {
            try
            {
                this.m_xLog.AddEntry("Info", "Using fallback update method...");

                //Show download speed
                try
                {
                    PerformanceCounterCategory category = new PerformanceCounterCategory("Network Interface");

                    string[] instanceNames = category.GetInstanceNames();

                    // Only the first listed interface is measured. If the category or counter is
                    // not available, the catch below just notes that no speed can be shown.
                    if (instanceNames.Length > 0)
                    {
                        string PCname = instanceNames[0];
                        performanceCounterRecieved = new PerformanceCounter("Network Interface", "Bytes Received/sec", PCname);

                        // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                        // Timer_Tick must marshal its text update to the UI.
                        var timer = new System.Timers.Timer(1000);
                        timer.Elapsed += Timer_Tick;
                        timer.Start();
                    }
                }
                catch
                {
                    this.m_xLog.AddEntry("Info", "Can not show download speed");
                }

                try
                {
                    foreach (var process in Process.GetProcessesByName("CefSharp.BrowserSubprocess"))
                    {
                        process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    // Topmost is cleared on the UI thread before the error box is shown; the
                    // update then continues.
                    Dispatcher.Invoke(() => { this.Topmost = false; return this.Topmost; });
                    File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", ex.ToString() + Environment.NewLine);
                    MessageBox.Show("See UpdaterLog.txt", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                try
                {
                    string downLoadLink;

                    // Unknown branch names use the same download as STABLE.
                    switch (m_xFileManager.Branch)
                    {
                        case "ALPHA":
                            downLoadLink = "https://www.googleapis.com/drive/v3/files/<ALPHA_FILE_ID>/?key=<GOOGLE_API_KEY>&alt=media"; //Alpha
                            break;
                        case "BETA":
                            downLoadLink = "https://www.googleapis.com/drive/v3/files/<BETA_FILE_ID>/?key=<GOOGLE_API_KEY>&alt=media"; //Beta
                            break;
                        case "CUTTING_EDGE":
                            downLoadLink = "https://www.googleapis.com/drive/v3/files/<CUTTING_EDGE_FILE_ID>/?key=<GOOGLE_API_KEY>&alt=media"; //CuttingEdge
                            break;
                        case "STABLE":
                            downLoadLink = "https://www.googleapis.com/drive/v3/files/<STABLE_FILE_ID>/?key=<GOOGLE_API_KEY>&alt=media"; //Stable
                            break;
                        default:
                            downLoadLink = "https://www.googleapis.com/drive/v3/files/<STABLE_FILE_ID>/?key=<GOOGLE_API_KEY>&alt=media"; //Stable
                            break;
                    }

                    this.m_xLog.AddEntry("Info", "Downloading Update...");

                    _DownloadUpdate(downLoadLink, "");

                    // The total bar is reset to the range 0 to 1 after the download; _StartBot
                    // later sets it to the full value.
                    TotalProgressbar.Dispatcher.Invoke(() =>
                    {
                        TotalProgressbar.Value = 0;
                        TotalProgressbar.Maximum = 1.0;
                    });

                    this.m_xLog.AddEntry("Info", "Finished Download");
                    this.m_xLog.AddEntry("Info", "Applying Update...");

                    _ExtractZIPFiles("");

                    this.m_xLog.AddEntry("Info", "Finished Update");
                    this.m_xLog.AddEntry("Info", "Starting Bot...");

                    // Two-second pause between applying the update and starting the program.
                    Task.Delay(2000).Wait();
                    _StartBot();
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => { this.Topmost = false; return this.Topmost; });
                    File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", ex.ToString() + Environment.NewLine);
                    MessageBox.Show("See UpdaterLog.txt", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Downloads into update.zip in the updater folder. Polling IsBusy every 50 ms makes the
        /// asynchronous download block this background thread until it ends.
        /// </summary>
        private void _DownloadUpdate(string sUrl, string sExtraPath)
        {
            try
            {
                Uri uri = new Uri(sUrl);

                WebClient w = new WebClient();
                w.DownloadFileAsync(uri, UpdaterProperties.m_sUpdaterPath + "update.zip");

                while (w.IsBusy)
                {
                    Task.Delay(50).Wait();
                }

                // The file bar gets half of its progress here. _ExtractZIPFiles adds the other 50
                // after setting Maximum to 100.
                FileProgressbar.Dispatcher.Invoke(() => { return FileProgressbar.Value += 50; });
                TotalProgressbar.Dispatcher.Invoke(() => { return TotalProgressbar.Value = 1; });
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Empties the old_updates folder, then for each archive entry backs up and deletes a
        /// matching top-level local file and extracts the entry, optionally below sExtraPath.
        /// Finally it updates the file bar and deletes the archive.
        /// </summary>
        private void _ExtractZIPFiles(string sExtraPath)
        {
            try
            {
                if (!Directory.Exists(UpdaterProperties.m_sUpdaterPath + "old_updates"))
                {
                    Directory.CreateDirectory(UpdaterProperties.m_sUpdaterPath + "old_updates");
                }
                else
                {
                    // Recursive delete followed by create, so the backup folder starts empty on
                    // each run.
                    Directory.Delete(UpdaterProperties.m_sUpdaterPath + "old_updates", true);
                    Directory.CreateDirectory(UpdaterProperties.m_sUpdaterPath + "old_updates");
                }
            }
            catch
            {
                throw;
            }

            try
            {
                // Full path of the downloaded archive; the listing below covers the files directly
                // in its folder.
                string sFullPath = Path.GetFullPath(UpdaterProperties.m_sUpdaterPath + "update.zip");

                string[] asLocalFiles = Directory.GetFiles(Path.GetDirectoryName(sFullPath));
                using (ZipArchive xArchive = ZipFile.OpenRead(sFullPath))
                {
                    if (asLocalFiles.Length != 0)
                    {
                        //Try to replace old file with new one, if !executing
                        string text = "";
                        foreach (ZipArchiveEntry newFile in xArchive.Entries)
                        {
                            text = newFile.FullName;
                            // Matching compares the whole entry name with a bare file name, so
                            // only root-level entries such as "a.dll" can match; "lib/a.dll" never
                            // does. Names containing "Updater.exe" are never backed up or deleted.
                            for (int i = 0; i <= asLocalFiles.Length - 1; i++)
                            {
                                if (Path.GetFileName(asLocalFiles[i]) == text && !(text.Contains("Updater.exe")))
                                {
                                    string sSourceFileName = Path.GetFileName(asLocalFiles[i]);

                                    if (File.Exists(UpdaterProperties.m_sUpdaterPath + "old_updates\\" + sSourceFileName + ".old"))
                                    {
                                        File.Replace(sSourceFileName,
                                                   UpdaterProperties.m_sUpdaterPath + "old_updates\\" + sSourceFileName + ".old",
                                                   UpdaterProperties.m_sUpdaterPath + "old_updates\\" + "backup_" + sSourceFileName, false);
                                    }
                                    else
                                    {
                                        // The first backup of a file in this run is copied to
                                        // old_updates as "name.old" before the file is deleted.
                                        File.Copy(asLocalFiles[i], UpdaterProperties.m_sUpdaterPath + "old_updates\\" + sSourceFileName + ".old");
                                    }

                                    File.Delete(asLocalFiles[i]);

                                    asLocalFiles[i] = "12358912350891623589395";
                                }
                            }

                            // Extraction follows the same rules as _ExtractZIP: the root-level
                            // "Updater.exe" entry is skipped, folder entries are only created, and
                            // all paths go through _GetExtractPath.
                            if (newFile.FullName != "Updater.exe" && !newFile.FullName.EndsWith("/"))
                            {
                                string sM = newFile.FullName.Replace(newFile.Name, "");
                                if (!string.IsNullOrWhiteSpace(sM))
                                    Directory.CreateDirectory(_GetExtractPath(UpdaterProperties.m_sUpdaterPath + (string.IsNullOrEmpty(sExtraPath) ? "" : sExtraPath + "\\"), sM));

                                if (!string.IsNullOrEmpty(sExtraPath))
                                    newFile.ExtractToFile(_GetExtractPath(UpdaterProperties.m_sUpdaterPath + sExtraPath + "\\", newFile.FullName), true);
                                else
                                    newFile.ExtractToFile(_GetExtractPath(UpdaterProperties.m_sUpdaterPath, newFile.FullName), true);
                            }
                            else if (newFile.FullName.EndsWith("/"))
                            {
                                Directory.CreateDirectory(_GetExtractPath(UpdaterProperties.m_sUpdaterPath, newFile.FullName));
                            }

                            this.m_xLog.AddEntry("Info", "Updated " + newFile.Name);
                        }
                    }
                }

                FileProgressbar.Dispatcher.Invoke(() =>
                {
                    FileProgressbar.Maximum = 100.0;
                    FileProgressbar.Value += 50;
                });

                // Waits 500 ms before deleting the downloaded archive.
                Task.Delay(500).Wait();
                File.Delete(sFullPath);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stops and disposes the client, fills the total bar, picks the start-up file, starts it
        /// and ends this process. Disposal errors are only written to the file, so they never
        /// prevent the start.
        /// </summary>
        private void _StartBot()
        {
            try
            {
                try
                {
                    if (m_xClient != null)
                    {
                        m_xClient.Stop();

                        if (m_xClient.Client != null)
                        {
                            lock (m_xClient.Client)
                            {
                                m_xClient.Client.Dispose(); // dispose inner CryDataBase
                            }
                        }

                        m_xClient.Dispose(); // dispose protocol
                    }
                }
                catch (Exception e)
                {
                    File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", e.ToString() + Environment.NewLine);
                }

                TotalProgressbar.Dispatcher.Invoke(() => { return TotalProgressbar.Value = 1; });

                string sStartUp = m_sStartUpFile;
                // When the server supplied no start-up file, the first of two fixed executable
                // names that exists in the updater folder is used. Otherwise a third fixed name is
                // used without checking that it exists.
                if (string.IsNullOrWhiteSpace(sStartUp))
                {
                    //Set new DordaTorClient
                    if (File.Exists(UpdaterProperties.m_sUpdaterPath + "DordaTorClient.exe"))
                    {
                        sStartUp = UpdaterProperties.m_sUpdaterPath + "DordaTorClient.exe";
                    }
                    else if (File.Exists(UpdaterProperties.m_sUpdaterPath + "DordaTor.exe"))
                    {
                        sStartUp = UpdaterProperties.m_sUpdaterPath + "DordaTor.exe";
                    }
                    else
                    {
                        sStartUp = UpdaterProperties.m_sUpdaterPath + "TwitchBot.exe";
                    }
                }

                // If the start fails, the exception is rethrown and the exit below is not reached,
                // so the updater stays open.
                Process.Start(sStartUp);

                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    Environment.Exit(0);
                }));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the text between the first cFirst and the next cSecond found from that position.
        /// For example, "a[bc]d" with '[' and ']' gives iIndex 1 and iRef 4; iIndex becomes 2, and
        /// Substring(2, 2) is "bc".
        /// </summary>
        private string SubtractString(string sText, char cFirst, char cSecond)
        {
            try
            {
                int iIndex = sText.IndexOf(cFirst);
                int iRef = sText.IndexOf(cSecond, iIndex);

                if (iIndex == -1 || iRef == -1)
                    return "";

                if (iIndex != sText.Length - 1)
                    iIndex += 1;

                return sText.Substring(iIndex, iRef - iIndex);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Analasys

        /// <summary>
        /// Adds the byte count of each transfer event. ProgressTimer_Tick reads and resets the
        /// total once a second.
        /// </summary>
        private void Client_DataTransfer(long lBytes)
        {
            lProgress += lBytes;
        }

        /// <summary>
        /// Each second, a non-zero byte count is added to the ring buffer and the buffer's average
        /// is shown in MiB/s (1048576 = 1024 × 1024). For example, samples 2097152 and 1048576
        /// average to 1572864, which is shown as "1.500". Idle seconds show "0" but are not added,
        /// so they do not lower the average.
        /// </summary>
        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (lProgress == 0)
                {
                    UpdateTextBlock.Text = "0";
                }
                else
                {
                    long lProg = lProgress;
                    lProgress = 0;

                    axProgress.Add(lProg);

                    UpdateTextBlock.Text = (axProgress.Average() / 1048576).ToString("0.000");
                }
            }
            catch
            {
                //Eat exceptions, since it is not important for the client
            }
        }

        /// <summary>
        /// Shows the counter's bytes per second divided twice by 1024. A missing counter gives null
        /// and an idle link gives 0; both leave the text unchanged. The update is invoked on the
        /// text block's dispatcher because this runs on a timer thread.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                float? fSpeed = performanceCounterRecieved?.NextValue() / 1024 / 1024;

                if (fSpeed == null || fSpeed == 0)
                    return;

                UpdateTextBlock.Dispatcher.Invoke(() => { return UpdateTextBlock.Text = fSpeed?.ToString("0.000"); });
            }
            catch
            {
                //Eat exceptions, since it is not important for the client
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// Appends the method name and the exception text to UpdaterLog.txt, recurses into each
        /// inner exception, and, when bAddToLog is true, adds an error entry to the on-screen log.
        /// </summary>
        private void _WriteExceptionToLog(MethodBase xBase, Exception ex, bool bAddToLog = true)
        {
            try
            {
                lock (m_xLogLockObject)
                {
                    File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt",
                    xBase.Name + Environment.NewLine + ex.ToString() + Environment.NewLine);

                    // Recursion stops when there is no inner exception or when an exception refers
                    // to itself.
                    if (ex.InnerException != null && ex.InnerException != ex)
                    {
                        _WriteExceptionToLog(xBase, ex.InnerException, bAddToLog);
                    }

                    // The status enum is looked up by reflection from the same assembly as the log
                    // control and parsed from "ERROR". The result is cached, so the lookup repeats
                    // only while the cached value is null or the enum's zero value.
                    if (m_eCryLogErrorStatus == null || m_eCryLogErrorStatus == 0)
                    {
                        Type xType = Assemblys.xSyriNexWPF.GetType("SyriNex.WPF.ELogStatus");

                        this.m_eCryLogErrorStatus = Enum.Parse(xType, "ERROR");
                    }

                    if (bAddToLog)
                    {
                        this.m_xLog.AddEntry("Error", ex.Message, this.m_eCryLogErrorStatus);
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Adds an info entry through the log control's dispatcher, so it can be called from the
        /// background update threads. If that fails, the error is appended to UpdaterLog.txt and
        /// shown in a message box.
        /// </summary>
        void Client_Log(string sInfo)
        {
            try
            {
                this.m_xLog.Dispatcher.Invoke(new Action(() =>
                {
                    this.m_xLog.AddEntry("Info", sInfo);
                }));
            }
            catch (Exception ex)
            {
                File.AppendAllText(UpdaterProperties.m_sUpdaterPath + "UpdaterLog.txt", ex.ToString());
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion
    }
}
