/*
 * Copies pairs of source and destination paths in the background. AwaitStart splits two
 * '|'-separated path lists and sorts each pair into a folder or a file. It picks a chunk size from
 * the source volume, then runs one Task that copies folders first and files second. Folders go
 * through CopyRecursivly, which copies each top-level subfolder tree on its own Task. Every file
 * ends in CopyFile, where a reader thread and a writer thread hand chunks to each other through
 * two AutoResetEvents. Written bytes collect in m_dGlobalWrite, which a timer turns into megabyte
 * progress; m_bRun lets Stop end every loop, and failed pairs gather in m_lsFailedFiles for
 * RetryFailedFiles.
 */
using SyriNex.Core.LibTools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace SyriNex.Core.Tasks
{
    public class DirectCopyTask : CopyTask
    {
        #region Variables
        /// <summary>
        /// The single background copy run. Start, AwaitStart and StartRetry return early only while
        /// its status is Running, and Stop waits on it.
        /// </summary>
        private Task m_xCopyTask;
        /// <summary>
        /// Bytes written, or skipped as already present, since the last progress report. CopyFile
        /// adds to it from every copy thread, and UpdateProgress reads it and sets it back to zero.
        /// </summary>
        private decimal m_dGlobalWrite;
        /// <summary>
        /// Guards every read and update of m_dGlobalWrite.
        /// </summary>
        private readonly object m_xGlobalWriteLock = new object();
        /// <summary>
        /// Run flag read by every copy loop. It is set before a run starts and cleared by Stop,
        /// which makes readers, writers and folder walks leave their loops.
        /// </summary>
        private bool m_bRun;
        /// <summary>
        /// Report timer. A new one is created for each run, and its Elapsed handler calls
        /// UpdateProgress every ReportRate milliseconds.
        /// </summary>
        private System.Timers.Timer xTimer;
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults: progress every 1000 ms, stopping allowed, pausing not, and files already at
        /// the destination are skipped.
        /// </summary>
        public DirectCopyTask()
        {
            ReportRate = 1000;
            CanStop = true;
            CanPause = false; //pause isn't allowed, may or may not change in the future
            OverrideExisting = false;
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Each event starts with an empty handler, so the code raises them without null checks,
        /// and a raise with no subscribers does nothing.
        /// </summary>
        public override event EventHandler TaskBegins = delegate { };

        public override event EventHandler TaskFinished = delegate { };

        public override event EventHandler<object[]> ProgressChanged = delegate { };

        public override event EventHandler<string> CurrentSourcePathChanged = delegate { };

        public override event EventHandler<string> CurrentFile = delegate { };

        public override event EventHandler<string> CopyLog = delegate { };
        #endregion

        #region Methods

        #region Start
        /// <summary>
        /// Starts a run through AwaitStart and reports success without waiting for the copy.
        /// Argument errors from AwaitStart are not caught here and reach the caller. The finally
        /// clears m_bRun again when no task exists or the task has left the waiting and running
        /// states, so a failed start leaves the flag off.
        /// </summary>
        public override (bool, string) Start(params object[] parameters)
        {
            try
            {
                if (m_xCopyTask != null)
                {
                    if (m_xCopyTask.Status == TaskStatus.Running)
                    {
                        return (false, "The task is already running.");
                    }
                }

                AwaitStart(parameters);
                return (true, "");
            }
            finally
            {
                if (m_xCopyTask == null)
                {
                    m_bRun = false;
                }
                else if (m_xCopyTask != null && m_xCopyTask.Status is not (TaskStatus.Running or TaskStatus.WaitingToRun))
                {
                    m_bRun = false;
                }
            }
        }

        /// <summary>
        /// Expects parameters[0] and parameters[1] to hold '|'-separated source and destination
        /// lists matched by position, e.g. "C:\a|C:\b.txt" and "D:\x|D:\y.txt". Every parameter,
        /// including extra ones, must be a non-blank string. Validation, path sorting and the
        /// volume lookup run on the caller's thread and throw there; only the copying runs inside
        /// the returned Task.
        /// </summary>
        public override Task AwaitStart(params object[] parameters)
        {
            try
            {
                List<string> lsSourceDirectories, lsDestinationDirectories;
                List<string> lsSourceFiles, lsDestinationFiles;

                if (m_xCopyTask != null)
                {
                    if (m_xCopyTask.Status == TaskStatus.Running)
                    {
                        return m_xCopyTask;
                    }
                }

                // The flag is set before validation. If a check below throws, the finally sees no
                // new running task and clears it again.
                m_bRun = true;

                if (parameters.Length < 2)
                {
                    throw new ArgumentOutOfRangeException("There needs to be at least 1 origin file and a destination file.");
                }

                if (parameters.Any(s => s is not string || string.IsNullOrWhiteSpace(s as string)))
                {
                    throw new ArgumentNullException("One of the given paths is null or empty.");
                }

                // Empty segments are dropped, so "a||b" counts as two paths, and the counts
                // compared below are taken after this removal.
                string[]
                    asSourcePaths = ((string)parameters[0]).Split('|', StringSplitOptions.RemoveEmptyEntries),
                    asDestinationPaths = ((string)parameters[1]).Split('|', StringSplitOptions.RemoveEmptyEntries);

                if (asSourcePaths.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("At least one source file needs to be provided.");
                }

                if (asDestinationPaths.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("At least one destination file needs to be provided.");
                }

                if (asSourcePaths.Length != asDestinationPaths.Length)
                {
                    throw new ArgumentOutOfRangeException("Source and destination paths need to match");
                }

                // Failures from the previous run are discarded, so from here on the list only
                // holds failures of this run.
                m_lsFailedFiles.Clear();
                lsSourceDirectories = new List<string>();
                lsSourceFiles = new List<string>();
                lsDestinationDirectories = new List<string>();
                lsDestinationFiles = new List<string>();

                // The chunk size comes from the first source only. A path starting with two
                // backslashes but not the long-path prefix is taken as a network share and gets a
                // fixed 0x400000-byte (4 MiB) chunk.
                if (asSourcePaths[0].StartsWith("\\\\") && !asSourcePaths[0].StartsWith("\\\\?\\"))
                {
                    IsNetworkSource = true;
                    WRSpeed = 0x400000;
                }
                else
                {
                    GetDiskFreeSpace(Path.GetPathRoot(asSourcePaths[0]),
                        out ulong iSectorsPerCluster,
                        out ulong iBytesPerSector,
                        out ulong ifreeClusters,
                        out ulong iTotalClusters);
                    // Local volumes use 256 clusters per chunk. For example, 8 sectors of 512
                    // bytes give a 4096-byte cluster and a 1,048,576-byte chunk.
                    WRSpeed = (int)(iSectorsPerCluster * iBytesPerSector) * 256;
                }

                for (int i = 0; i < asSourcePaths.Length; ++i)
                {
                    string sSource = asSourcePaths[i];
                    try
                    {
                        // Each pair is sorted by whether the source is a folder. The destination
                        // at the same index goes into the matching list, so the two lists stay
                        // aligned.
                        FileAttributes iAttr = File.GetAttributes(sSource);
                        if ((iAttr & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            lsSourceDirectories.Add(sSource);
                            lsDestinationDirectories.Add(asDestinationPaths[i]);
                        }
                        else
                        {
                            lsSourceFiles.Add(sSource);
                            lsDestinationFiles.Add(asDestinationPaths[i]);
                        }
                    }
                    catch (FileNotFoundException exc)
                    {
                        // Only a missing file is turned into an ArgumentException here, after the
                        // original exception is stored in ExceptionManager.
                        ExceptionManager.AddException(exc);
                        throw new ArgumentException("The given path '" + sSource + "' is not valid");
                    }
                }

                // ReportRate is nullable; without a value the timer ticks every 1000 ms.
                xTimer = new System.Timers.Timer(ReportRate ?? 1000);
                xTimer.Elapsed += Timer_Tick;

                m_xCopyTask = Task.Run(() =>
                {
                    try
                    {
                        Progress = 0;
                        TaskBegins(this, EventArgs.Empty);
                        xTimer.Start();
                        // Folders are copied before single files, each in the order given.
                        for (int i = 0; i < lsSourceDirectories.Count; ++i)
                        {
                            string sSource = lsSourceDirectories[i];
                            CurrentSourcePathChanged(this, sSource);
                            CopyRecursivly(sSource, lsDestinationDirectories[i]);
                        }
                        for (int i = 0; i < lsSourceFiles.Count; ++i)
                        {
                            string sSource = lsSourceFiles[i];
                            CurrentSourcePathChanged(this, sSource);
                            CopyFile(sSource, lsDestinationFiles[i]);
                        }
                        // Stopping the timer and then calling UpdateProgress once more flushes the
                        // bytes written since the last tick. Progress therefore holds the full
                        // total before TaskFinished is raised.
                        xTimer?.Stop();
                        UpdateProgress();
                        TaskFinished(this, EventArgs.Empty);
                    }
                    catch (Exception exc)
                    {
                        // Any exception that escapes the copy loops ends the run here without
                        // raising TaskFinished, and the log line names only the folder lists.
                        ExceptionManager.AddException(exc);
                        Console.Write(exc.ToString());
                        _CopyLog($"Failed copy task for '{string.Join(";", lsSourceDirectories)}' to '{string.Join(";", lsDestinationDirectories)}'");
                    }
                });
                return m_xCopyTask;
            }
            finally
            {
                if (m_xCopyTask == null)
                {
                    m_bRun = false;
                }
                else if (m_xCopyTask != null && m_xCopyTask.Status is not (TaskStatus.Running or TaskStatus.WaitingToRun))
                {
                    m_bRun = false;
                }
            }
        }

        /// <summary>
        /// Same setup as AwaitStart, but every source is treated as a file and copied with
        /// CopyFile. There is no folder check and no check that the two lists have equal length;
        /// RetryFailedFiles builds them from pairs, so they match. It returns without waiting for
        /// the copy.
        /// </summary>
        private (bool, string) StartRetry(params object[] axParameters)
        {
            {
                try
                {
                    if (m_xCopyTask != null)
                    {
                        if (m_xCopyTask.Status == TaskStatus.Running)
                        {
                            return (false, "The task is already running.");
                        }
                    }

                    m_bRun = true;

                    if (axParameters.Count() < 2)
                    {
                        throw new ArgumentOutOfRangeException("There needs to be at least 1 origin file and a destination folder.");
                    }

                    if (axParameters.Any(s => s is not string || string.IsNullOrWhiteSpace((string)s)))
                    {
                        throw new ArgumentNullException("One of the given paths is null or empty.");
                    }

                    string[]
                        asSourcePaths = ((string)axParameters[0]).Split(new char[] { '|' },
                            StringSplitOptions.RemoveEmptyEntries),
                        asDestinationPaths = ((string)axParameters[1]).Split(new char[] { '|' },
                            StringSplitOptions.RemoveEmptyEntries);

                    if (asSourcePaths.Length == 0)
                    {
                        throw new ArgumentOutOfRangeException("At least one source file needs to be provided.");
                    }

                    if (asDestinationPaths.Length == 0)
                    {
                        throw new ArgumentNullException("At least one destination path needs to be provided.");
                    }

                    // Failed pairs are cleared after RetryFailedFiles has already read them into
                    // the path strings, so files that fail again during the retry fill the list
                    // anew.
                    m_lsFailedFiles.Clear();

                    if (asSourcePaths[0].StartsWith("\\\\") && !asSourcePaths[0].StartsWith("\\\\?\\"))
                    {
                        IsNetworkSource = true;
                        WRSpeed = 0x400000;
                    }
                    else
                    {
                        GetDiskFreeSpace(Path.GetPathRoot(asSourcePaths[0]),
                            out ulong iSectorsPerCluster,
                            out ulong iBytesPerSector,
                            out ulong ifreeClusters,
                            out ulong iTotalClusters);
                        WRSpeed = (int)(iSectorsPerCluster * iBytesPerSector) * 256;
                    }

                    xTimer = new System.Timers.Timer(ReportRate ?? 1000);
#pragma warning disable
                    xTimer.Elapsed += Timer_Tick;
#pragma warning restore
                    m_xCopyTask = Task.Run(() =>
                    {
                        try
                        {
                            Progress = 0;
                            TaskBegins(this, new EventArgs());
                            xTimer.Start();
                            int l = asSourcePaths.Length;
                            for (int i = 0; i < l; ++i)
                            {
                                CurrentSourcePathChanged(this, asSourcePaths[i]);
                                CopyFile(asSourcePaths[i], asDestinationPaths[i]);
                            }

                            xTimer?.Stop();
                            UpdateProgress();
                            TaskFinished(this, new EventArgs());
                        }
                        catch (Exception exc)
                        {
                            ExceptionManager.AddException(exc);
                            Console.Write(exc.ToString());
                            _CopyLog($"Failed copy task for '{string.Join(";", asSourcePaths)}' to '{string.Join(";", asDestinationPaths)}'");
                        }
                    });
                    return (true, "");
                }
                finally
                {
                    if (m_xCopyTask == null || m_xCopyTask != null && m_xCopyTask.Status is not (TaskStatus.Running or TaskStatus.WaitingToRun))
                    {
                        m_bRun = false;
                    }
                }
            }
        }
        #endregion
        #region Control
        /// <summary>
        /// Throws when CanStop is false. Otherwise it clears the run flag and blocks until the
        /// background task ends. The current file's writer deletes its partial destination, and the
        /// remaining files and folders are skipped.
        /// </summary>
        public override void Stop()
        {
            if (!CanStop)
            {
                throw new ArgumentException("Stopping is not allowed. The CanStop property was configured to not allow stopping.");
            }
            m_bRun = false;
            m_xCopyTask?.Wait();
        }
        #endregion

        #region Replacing Failed Files

        public override (bool, string) RetryFailedFiles()
        {
            // Builds two '|'-joined strings from the failed pairs in order. For example, (a, x)
            // and (b, y) become "a|b" and "x|y", which StartRetry splits back into matching
            // positions.
            if (m_lsFailedFiles.Count == 0) { return (true, "No files for retry"); }

            string
                sSourcePaths = m_lsFailedFiles[0].Item1,
                sDestinationPaths = m_lsFailedFiles[0].Item2;

            int l = m_lsFailedFiles.Count;
            for (int i = 1; i < l; ++i)
            {
                sSourcePaths += "|" + m_lsFailedFiles[i].Item1;
                sDestinationPaths += "|" + m_lsFailedFiles[i].Item2;
            }

            return StartRetry(sSourcePaths, sDestinationPaths);
        }

        public override bool HasFailedFiles()
        {
            return m_lsFailedFiles.Count > 0;
        }

        public override ConcurrentList<(string, string)> GetFailedFiles()
        {
            return m_lsFailedFiles;
        }
        #endregion

        #region Configure
        /// <summary>
        /// Takes strings of the form Name=value and matches them by prefix against CanStop,
        /// CanPause, OverrideExisting and ProgressReportRate; other objects and unknown strings are
        /// ignored. The split keeps everything after the first '=', so "ProgressReportRate=500"
        /// sets ReportRate to 500, used when the next run creates its timer. A value that does not
        /// parse, or a name with nothing after '=', throws.
        /// </summary>
        public override void Configure(params object[] axParameters)
        {
            foreach (object oParam in axParameters)
            {
                if (oParam is string)
                {
                    string sParam = (string)oParam;

                    if (sParam.StartsWith(nameof(CanStop)))
                    {
                        CanStop = bool.Parse(sParam.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                        continue;
                    }
                    else if (sParam.StartsWith(nameof(CanPause)))
                    {
                        CanPause = bool.Parse(sParam.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                        continue;
                    }
                    else if (sParam.StartsWith(nameof(OverrideExisting)))
                    {
                        OverrideExisting = bool.Parse(sParam.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                        continue;
                    }
                    else if (sParam.StartsWith("ProgressReportRate"))
                    {
                        ReportRate = int.Parse(sParam.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                        continue;
                    }
                }
            }
        }
        #endregion

        #region Copy
        /// <summary>
        /// Copies the contents of the source folder into the destination folder, not the folder
        /// itself: "C:\data" to "D:\out" puts C:\data\a\f.txt at D:\out\a\f.txt. Each direct
        /// subfolder is copied on its own Task through CopyDirectory, while the top-level files are
        /// copied on the current thread. Errors are logged here rather than thrown.
        /// </summary>
        void CopyRecursivly(string sSourcePath, string sDestinationPath)
        {
            try
            {
                // Paths not already starting with two backslashes get the long-path prefix, and a
                // trailing separator is added. The separator matters because CopyDirectory strips
                // sSourcePath from subfolder paths to get the relative part.
                if (!sDestinationPath.StartsWith("\\\\"))
                {
                    sDestinationPath = "\\\\?\\" + sDestinationPath;
                }
                if (!sDestinationPath.EndsWith("\\") && !sDestinationPath.EndsWith("/"))
                {
                    sDestinationPath += "\\";
                }
                if (!sSourcePath.StartsWith("\\\\"))
                {
                    sSourcePath = "\\\\?\\" + sSourcePath;
                }
                if (!sSourcePath.EndsWith("\\") && !sSourcePath.EndsWith("/"))
                {
                    sSourcePath += "\\";
                }

                // Directory.GetDirectories returns entries built on the prefixed sSourcePath. They
                // therefore already begin with two backslashes and share the exact prefix that
                // CopyDirectory removes.
                string[] asDirectories = Directory.GetDirectories(sSourcePath);
                int l = asDirectories.Length;
                Task[] axTasks = new Task[l];
                for (int i = 0; i < l; ++i)
                {
                    // The loop index is copied so each Task captures its own directory slot rather
                    // than the shared counter.
                    int iDirectory = i;
                    axTasks[iDirectory] = Task.Run(() =>
                    {
                        try
                        {
                            if (!asDirectories[iDirectory].StartsWith("\\\\"))
                            {
                                asDirectories[iDirectory] = "\\\\?\\" + asDirectories[iDirectory];
                            }

                            CopyDirectory(asDirectories[iDirectory]);
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.AddException(e);
                            Console.Write(e.ToString());
                            _CopyLog($"Failed recursive copy of '{sSourcePath}' to '{sDestinationPath}'");
                        }
                    });
                }

                // Copy files, by dereferencing source attributes
                DirectoryInfo xSourceDI = new DirectoryInfo(sSourcePath);
                // Replacing the path with itself always yields an empty string, so top-level files
                // go straight into sDestinationPath.
                string destinationSubDirectory = sSourcePath.Replace(sSourcePath, ""); // from subdirectory

                string[] asFiles = Directory.GetFiles(sSourcePath, "*.*", SearchOption.TopDirectoryOnly);

                Directory.CreateDirectory(destinationSubDirectory = Path.GetFullPath(sDestinationPath + destinationSubDirectory));
                foreach (var sFile in asFiles)
                {
                    // A stop ends the file loop at the next file boundary; the file in progress is
                    // handled by CopyFile.
                    if (!m_bRun) { break; }

                    string sCurrFile = sFile;
                    if (!sCurrFile.StartsWith("\\\\"))
                    {
                        sCurrFile = "\\\\?\\" + sCurrFile;
                    }
                    string dstFile = Path.Combine(destinationSubDirectory, Path.GetFileName(sCurrFile));
                    if (!dstFile.StartsWith("\\\\"))
                    {
                        dstFile = "\\\\?\\" + dstFile;
                    }
                    CopyFile(sCurrFile, dstFile);
                }

                // The subfolder Tasks catch their own exceptions, so this wait only makes sure
                // every subtree has finished before the folder timestamps are written.
                Task.WaitAll(axTasks);

                // Timestamps are applied last because creating subfolders and files inside the
                // destination would change its times again.
                Directory.SetCreationTime(destinationSubDirectory, xSourceDI.CreationTime);
                Directory.SetLastAccessTime(destinationSubDirectory, xSourceDI.LastAccessTime);
                Directory.SetLastWriteTime(destinationSubDirectory, xSourceDI.LastWriteTime);
            }
            catch (Exception exc)
            {
                ExceptionManager.AddException(exc);
                Console.Write(exc.ToString());
                _CopyLog($"Failed copy task '{sSourcePath}' to '{sDestinationPath}'");
            }

            // Walks a subtree depth-first on the calling Task: subfolders first, then this
            // folder's files, then its timestamps. The destination is sDestinationPath plus the
            // part of the path after sSourcePath, e.g. "\\?\C:\data\a\b\" minus "\\?\C:\data\"
            // gives "a\b\". An error is logged and not rethrown, so the parent goes on with the
            // sibling folders and its own files.
            void CopyDirectory(string sDirectoryPath)
            {
                try
                {
                    if (!sDirectoryPath.EndsWith("\\") && !sDirectoryPath.EndsWith("/"))
                    {
                        sDirectoryPath += "\\";
                    }

                    foreach (string sSubDirectorie in Directory.GetDirectories(sDirectoryPath))
                    {
                        // Once the run flag is cleared, no further subfolders are entered.
                        if (!m_bRun) { break; }

                        if (!sSubDirectorie.StartsWith("\\\\"))
                        {
                            CopyDirectory("\\\\?\\" + sSubDirectorie);
                        }
                        else
                        {
                            CopyDirectory(sSubDirectorie);
                        }
                    }

                    // Copy files, by dereferencing source attributes
                    DirectoryInfo xSourceDI = new DirectoryInfo(sDirectoryPath);
                    string destinationSubDirectory = sDirectoryPath.Replace(sSourcePath, ""); // from subdirectory

                    string[] asFiles = Directory.GetFiles(sDirectoryPath, "*.*", SearchOption.TopDirectoryOnly);

                    destinationSubDirectory = Path.GetFullPath(sDestinationPath + destinationSubDirectory);
                    Directory.CreateDirectory(destinationSubDirectory);
                    foreach (var sFile in asFiles)
                    {
                        if (!m_bRun) { break; }

                        string sCurrFile = sFile;
                        if (!sCurrFile.StartsWith("\\\\"))
                        {
                            sCurrFile = "\\\\?\\" + sCurrFile;
                        }
                        string dstFile = Path.Combine(destinationSubDirectory, Path.GetFileName(sCurrFile));
                        if (!dstFile.StartsWith("\\\\"))
                        {
                            dstFile = "\\\\?\\" + dstFile;
                        }
                        CopyFile(sCurrFile, dstFile);
                    }

                    Directory.SetCreationTime(destinationSubDirectory, xSourceDI.CreationTime);
                    Directory.SetLastAccessTime(destinationSubDirectory, xSourceDI.LastAccessTime);
                    Directory.SetLastWriteTime(destinationSubDirectory, xSourceDI.LastWriteTime);
                }
                catch (Exception exc)
                {
                    ExceptionManager.AddException(exc);
                    _CopyLog($"Failed to copy directory '{sDirectoryPath}'");
                }
            }
        }



        /// <summary>
        /// Copies one file with a reader thread and a writer thread that take turns on one shared
        /// buffer. The writer copies each chunk into its own buffer, then lets the reader fetch the
        /// next chunk while it writes. Errors are recorded in m_lsFailedFiles and logged instead of
        /// thrown, so one bad file does not end the run.
        /// </summary>
        void CopyFile(string sSourcePath, string sDestinationPath)
        {
            byte[] acBuffer;
            try
            {
                // An existing destination is skipped unless OverrideExisting is set. Its source
                // size still counts toward the bytes reported, so progress covers the whole set.
                if (File.Exists(sDestinationPath) && !this.OverrideExisting)
                {
                    lock (m_xGlobalWriteLock) { m_dGlobalWrite += new FileInfo(sSourcePath).Length; }
                    return;
                }

                CurrentFile(this, sSourcePath);
                // The source is opened with FileShare.None, so other opens of it fail while it is
                // copied. FileMode.Create truncates an existing destination.
                using (FileStream xSourceStream = new FileStream(sSourcePath, FileMode.Open, FileAccess.Read, FileShare.None))
                using (FileStream xFileStream = new FileStream(sDestinationPath, FileMode.Create, FileAccess.Write))
                {
                    // The first chunk is min(WRSpeed, length). A zero-length file gets an empty
                    // buffer and neither loop runs, leaving an empty destination that still
                    // receives attributes and times.
                    long lSourceLength = xSourceStream.Length;
                    if (lSourceLength >= WRSpeed)
                    {
                        acBuffer = new byte[WRSpeed];
                    }
                    else
                    {
                        acBuffer = new byte[lSourceLength];
                    }
                    Exception? writeException = null;
                    Exception? readException = null;
                    // writeLockEvent tells the writer a chunk is ready. readLockEvent tells the
                    // reader the writer has taken its copy and the shared buffer may be replaced.
                    var writeLockEvent = new AutoResetEvent(false);
                    var readLockEvent = new AutoResetEvent(false);
                    var readThread = new Thread(() =>
                    {
                        try
                        {
                            long ilBytesCopied = 0;
                            int iRead = -1;
                            while ((ilBytesCopied != lSourceLength) && m_bRun)
                            {
                                // Each read adds to the running total; the loop ends when the
                                // total equals the source length or the run flag is cleared.
                                ilBytesCopied += iRead = xSourceStream.ReadAtLeast(acBuffer, acBuffer.Length);

                                writeLockEvent.Set();
                                if (ilBytesCopied == lSourceLength)
                                {
                                    break;
                                }
                                // The wait is checked every 5 seconds, so the reader does not block
                                // forever if the run is stopped or the writer has failed.
                                if (!WaitForSignal(readLockEvent, 5000, () => !m_bRun || writeException != null)) { break; }

                                // Later chunks are min(WRSpeed, remaining). With a 1,048,576-byte
                                // chunk and a 2,621,440-byte file, the reads are 1,048,576,
                                // 1,048,576 and 524,288 bytes.
                                if ((lSourceLength - ilBytesCopied) >= WRSpeed)
                                {
                                    acBuffer = new byte[WRSpeed];
                                }
                                else
                                {
                                    acBuffer = new byte[lSourceLength - ilBytesCopied];
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.AddException(e);
                            Console.Write(e.ToString());
                            readException = e;
                        }
                    });
                    var writeThread = new Thread(() =>
                    {
                        try
                        {
                            byte[] acCopyBuffer = new byte[0];
                            long ilBytesCopied = 0;

                            while ((ilBytesCopied != lSourceLength) && m_bRun)
                            {
                                // The writer waits for a chunk, checking every 15 seconds whether
                                // the run was stopped or the reader failed. Its copy buffer
                                // is resized to match the reader's buffer, which only changes size
                                // for the last, shorter chunk.
                                if (!WaitForSignal(writeLockEvent, 15000, () => !m_bRun || readException != null)) { break; }
                                if (acCopyBuffer.Length != acBuffer.Length)
                                {
                                    acCopyBuffer = new byte[acBuffer.Length];
                                }

                                System.Buffer.BlockCopy(acBuffer, 0, acCopyBuffer, 0, acCopyBuffer.Length);
                                // The signal comes after the copy into acCopyBuffer, so the reader
                                // can replace acBuffer while this thread writes.
                                readLockEvent.Set();

                                xFileStream.Write(acCopyBuffer, 0, acCopyBuffer.Length);

                                // The counter and m_dGlobalWrite advance by the copied buffer's
                                // full length, which is what the timer later reports.
                                ilBytesCopied += acCopyBuffer.Length;
                                lock (m_xGlobalWriteLock) { m_dGlobalWrite += acCopyBuffer.Length; }
                            }

                            // After a stop, the partial destination is closed and deleted, and the
                            // outer using then disposes the already closed stream.
                            if (!m_bRun)
                            {
                                /* Close the streams first! */
                                xFileStream.Close();

                                File.Delete(sDestinationPath);
                            }
                        }
                        catch (Exception exc)
                        {
                            ExceptionManager.AddException(exc);
                            Console.Write(exc.ToString());
                            writeException = exc;
                        }
                    });

                    readThread.Name = "File read - " + sSourcePath;
                    writeThread.Name = "File write - " + sSourcePath;

                    /* Start copy */
                    readThread.Start();
                    writeThread.Start();

                    readThread.Join();
                    writeThread.Join();

                    // The threads store their exceptions instead of throwing, so failures are
                    // checked after both have joined.
                    if (writeException != null || readException != null)
                    {
                        xFileStream.Close();
                        File.Delete(sDestinationPath);
                        m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
                        _CopyLog($"Failed to copy file '{sSourcePath}' to '{sDestinationPath}'");
                    }
                    else
                    {
                        // If the writer deleted the destination after a stop, these calls throw
                        // and the outer catch records the pair as failed. Only creation and
                        // last-write times are copied.
                        FileAttributes iAttr = ChangeAttributes(File.GetAttributes(sSourcePath));

                        File.SetAttributes(sDestinationPath, iAttr);
                        File.SetCreationTime(sDestinationPath, File.GetCreationTime(sSourcePath));
                        File.SetLastWriteTime(sDestinationPath, File.GetLastWriteTime(sSourcePath));
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors from opening the streams or setting attributes land here, and the pair is
                // added to the failed list for RetryFailedFiles.
                ExceptionManager.AddException(exc);
                m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
                _CopyLog($"Failed to copy file '{sSourcePath}' to '{sDestinationPath}'");
            }
        }
        #endregion
        #region Methods for file attributes
        /// <summary>
        /// All defined FileAttributes values, read once and reused by ChangeAttributes.
        /// </summary>
        private static readonly Array FileAttributeArray = Enum.GetValues(typeof(FileAttributes));

        /// <summary>
        /// Rebuilds the attribute mask from the defined enum values present in orgAttr. For Hidden
        /// | Archive both flags are kept, while bits without a defined value are dropped.
        /// </summary>
        FileAttributes ChangeAttributes(FileAttributes orgAttr)
        {
            FileAttributes newAttributes = FileAttributes.None;
            foreach (FileAttributes attr in FileAttributeArray)
            {
                if (orgAttr.HasFlag(attr))
                {
                    newAttributes |= attr;
                }
            }

            return newAttributes;
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Converts the bytes written since the last call into megabytes of 1,048,576 bytes, zeroes
        /// the counter and adds the amount to the running Progress. It then raises ProgressChanged
        /// with the interval amount and the total. For example, 3,145,728 bytes within a 1000 ms
        /// tick give 3, which at the default rate is megabytes per second.
        /// </summary>
        void UpdateProgress()
        {
            decimal dfSend;
            lock (m_xGlobalWriteLock) { dfSend = m_dGlobalWrite; m_dGlobalWrite = 0; }
            decimal m_dFloat;
            decimal m_dPowTwo = dfSend / 1024 / 1024;
            m_dFloat = m_dPowTwo;

            Progress += m_dFloat;

            ProgressChanged(this, [m_dFloat, Progress]);
        }

        /// <summary>
        /// Prefixes each log message with the current time, formatted by ToValidFilenameTime,
        /// before raising CopyLog.
        /// </summary>
        private void _CopyLog(string info)
        {
            CopyLog(this, $"[{DateTime.Now.ToValidFilenameTime()}] {info}");
        }
        #endregion
        #endregion
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so ProgressChanged handlers
        /// run apart from both the caller and the copy threads.
        /// </summary>
        private void Timer_Tick(object? sender, ElapsedEventArgs e)
        {
            UpdateProgress();
        }
    }
}
