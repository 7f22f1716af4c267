/*
 * Copies a set of source paths into one destination folder. Folders are copied recursively and
 * loose files are copied flat, with the copying fanned out over TaskPool workers. AwaitStart
 * checks the parameters, sorts sources into directories and files, and starts one background task.
 * That task walks the directory trees through the two CopyRecursivly overloads and queues every
 * file to CopyFile. CopyFile pipes each file through a reader task and a writer task, can verify
 * the copy with MD5, and then copies attributes and timestamps. The shared m_bRun flag is the
 * cancellation signal polled everywhere, and _globalWrite collects byte counts that a timer turns
 * into megabyte progress events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using SyriNex.Core.LibTools;

namespace SyriNex.Core.Tasks
{
    public class ThreadedCopy : CopyTask
    {
        /// <summary>
        /// Cached once so ChangeAttributes does not call Enum.GetValues for every copied file.
        /// </summary>
        private static readonly Array FileAttributeArray =
            Enum.GetValues(typeof(FileAttributes));

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised from worker and timer
        /// threads without a null check.
        /// </summary>
        public override event EventHandler TaskBegins = delegate { };
        public override event EventHandler TaskFinished = delegate { };
        public override event EventHandler<object[]> ProgressChanged = delegate { };
        public override event EventHandler<string> CurrentSourcePathChanged = delegate { };
        public override event EventHandler<string> CopyLog = delegate { };

        /// <summary>
        /// When true, CopyFile opens the destination for read as well as write, hashes both sides
        /// and treats a hash mismatch as a failed file.
        /// </summary>
        public bool ReadBackHash { get; protected set; } = true;
        /// <summary>
        /// When true, an existing destination is skipped only if its last write time and length
        /// both match the source; when false, OverrideExisting decides.
        /// </summary>
        public bool OnlyCheckFileDiffByLastWriteTimeAndSize { get; protected set; } = true;

        /// <summary>
        /// Worker count for the loose-file pool and for each per-subdirectory pool; Configure can
        /// change it before a run.
        /// </summary>
        private int _poolSize = 16;
        /// <summary>
        /// Guards _globalWrite, which the write tasks, the skip paths and the timer thread all
        /// touch.
        /// </summary>
        private readonly Lock _progressLock = new();
        /// <summary>
        /// Cooperative stop flag: set true when a run starts, cleared by Stop, and polled by every
        /// loop so workers leave early.
        /// </summary>
        private bool m_bRun;
        /// <summary>
        /// Created on the first run and reused, so its interval is fixed by ReportRate as it was at
        /// that moment.
        /// </summary>
        private System.Timers.Timer _progressTimer;
        /// <summary>
        /// Lists only the direct files of one folder and skips inaccessible entries, because the
        /// recursion into subfolders is done by hand.
        /// </summary>
        private readonly EnumerationOptions _defaultEnumerationOptions = new EnumerationOptions{IgnoreInaccessible = true, RecurseSubdirectories = false, ReturnSpecialDirectories = true};
        private Task _copyTask;
        /// <summary>
        /// Bytes written or skipped since the last progress report; UpdateProgress drains it back
        /// to zero.
        /// </summary>
        private decimal _globalWrite;

        /// <summary>
        /// Default settings: report once per second, stopping allowed, pausing not offered, and
        /// existing files not overwritten.
        /// </summary>
        public ThreadedCopy()
        {
            ReportRate = 1000;
            CanStop = true;
            CanPause = false;
            OverrideExisting = false;
        }

        /// <summary>
        /// Starts the copy without waiting and returns whether it was started, plus a message when
        /// a run is already in progress.
        /// </summary>
        public override (bool Successful, string Error) Start(params object[] parameters)
        {
            try
            {
                if (_copyTask is { Status: TaskStatus.Running })
                {
                    return (false, "The task is already running.");
                }

                // The Task returned by AwaitStart is not awaited here, so the caller gets control
                // back as soon as the background work is queued.
                AwaitStart(parameters);
                return (true, "");
            }
            finally
            {
                // Clears the run flag again when no task exists or the task is neither running nor
                // waiting to run, for example after it finished at once.
                if (_copyTask == null)
                {
                    m_bRun = false;
                }
                else if (_copyTask != null && _copyTask.Status != TaskStatus.Running && _copyTask.Status != TaskStatus.WaitingToRun)
                {
                    m_bRun = false;
                }
            }
        }

        /// <summary>
        /// Validates the parameters, prepares the chunk size and the source lists, then returns the
        /// background Task that does the whole copy; a running task is returned as-is.
        /// </summary>
        public override Task AwaitStart(params object[] parameters)
        {
            try
            {
                string[] asSourcePaths;
                string sDestinationFolder;

                List<string> lsDirectories;
                List<string> lsFiles;


                if (_copyTask is { Status: TaskStatus.Running })
                {
                    return _copyTask;
                }

                m_bRun = true;

                // Parameter 0 holds the source paths and parameter 1 the destination folder.
                if (parameters.Length < 2)
                {
                    throw new ArgumentOutOfRangeException(
                        "There needs to be at least 1 origin file and a destination folder.");
                }

                // The source list and the destination folder must be non-blank strings; anything
                // else throws ArgumentNullException before any work starts.
                if (parameters.Take(2).Any(s => s is not string || string.IsNullOrWhiteSpace((string)s)))
                {
                    throw new ArgumentNullException("One of the given paths is null or empty.");
                }

                // Sources are separated by '|', and empty segments are dropped, so "C:\a|C:\b||"
                // gives two paths.
                asSourcePaths = ((string)parameters[0]).Split('|', StringSplitOptions.RemoveEmptyEntries);
                sDestinationFolder = (string)parameters[1];

                bool blCreateDestinationFolderIfMissing = false;
                if (parameters.Length > 2 && parameters[2] is bool blCreate)
                {
                    blCreateDestinationFolderIfMissing = blCreate;
                }

                // A source string such as "||" splits into nothing and is rejected here.
                if (asSourcePaths.Length == 0)
                {
                    throw new ArgumentOutOfRangeException("At least one source file needs to be provided.");
                }

                if (string.IsNullOrWhiteSpace(sDestinationFolder))
                {
                    throw new ArgumentNullException("A destination folder needs to be provided.");
                }

                // Failures from an earlier run are cleared, so the list only ever describes the
                // current run.
                m_lsFailedFiles.Clear();

                // A trailing separator is added because loose-file destinations are built by plain
                // concatenation with the file name.
                if (!sDestinationFolder.EndsWith("\\") && !sDestinationFolder.EndsWith("/"))
                {
                    sDestinationFolder += "\\";
                }

                // A path starting with two backslashes is a UNC share, unless it is the
                // extended-length prefix "\\?\".
                if (sDestinationFolder.StartsWith("\\\\") && !sDestinationFolder.StartsWith("\\\\?\\"))
                {
                    IsNetworkDestination = true;
                }


                lsDirectories = new List<string>();
                lsFiles = new List<string>();

                // Only the first source decides whether the source is on the network and what
                // chunk size WRSpeed all copies use.
                if (asSourcePaths[0].StartsWith("\\\\") && !asSourcePaths[0].StartsWith("\\\\?\\"))
                {
                    IsNetworkSource = true;
                    WRSpeed = 8388608;
                }
                else
                {
                    // The chunk size is cluster size times 512: for example 8 sectors per cluster
                    // times 512 bytes per sector is 4096, and times 512 gives 2,097,152 bytes per
                    // read.
                    GetDiskFreeSpace(Path.GetPathRoot(asSourcePaths[0]), out var sectorsPerCluster, out var bytesPerSector, out var numberOfFreeClusters, out var totalNumberOfClusters);
                    var iFreeSpace = (int)(sectorsPerCluster * bytesPerSector) * 512;
                    WRSpeed = iFreeSpace;
                }

                // Each source is classified as directory or file by its attributes; a missing path
                // raises FileNotFoundException, which is turned into an ArgumentException naming
                // the path.
                foreach (string sPath in asSourcePaths)
                {
                    try
                    {
                        FileAttributes xColFileAttrs = File.GetAttributes(sPath);
                        if (xColFileAttrs.HasFlag(FileAttributes.Directory))
                        {
                            lsDirectories.Add(sPath);
                        }
                        else
                        {
                            lsFiles.Add(sPath);
                        }
                    }
                    catch (FileNotFoundException xE)
                    {
                        throw new ArgumentException("The given path '" + sPath + "' is not valid");
                    }
                }

                if (blCreateDestinationFolderIfMissing)
                {
                    if (!Directory.Exists(sDestinationFolder))
                    {
                        Directory.CreateDirectory(sDestinationFolder);
                    }
                }


                // The Elapsed handler is attached only once, so repeated runs never raise
                // duplicate progress events.
                if (_progressTimer == null)
                {
                    _progressTimer = new System.Timers.Timer(ReportRate.GetValueOrDefault(1000));
                    _progressTimer.Elapsed += Timer_Tick;
                }

                // Everything below runs on a thread-pool thread; exceptions are caught inside, so
                // the returned Task completes normally even when the copy fails.
                _copyTask = Task.Run(() =>
                {
                    // This pool only serves the loose files; directories bring their own pools.
                    TaskPool xTaskPool = new TaskPool(_poolSize);
                    try
                    {
                        Progress = 0;

                        TaskBegins(this, EventArgs.Empty);

                        _progressTimer!.Start();

                        // Top-level directories are handled one after another, and each call
                        // blocks until its whole tree is copied, before any loose file is queued.
                        foreach (string sDirectory in lsDirectories)
                        {
                            CurrentSourcePathChanged(this, sDirectory);
                            CopyRecursivly(sDirectory, sDestinationFolder);
                        }

                        xTaskPool.Start();
                        foreach (string sFile in lsFiles)
                        {
                            CurrentSourcePathChanged(this, sFile);
                            // Loose files are placed directly under the destination folder by file
                            // name, so two sources with the same name end up at the same target.
                            xTaskPool.Add(() => { CopyFile(sFile, sDestinationFolder + Path.GetFileName(sFile)); });
                        }

                        // The wait is skipped when no loose files were given.
                        if (lsFiles.Count > 0)
                        {
                            xTaskPool.WaitForAllTasksToFinish();
                        }
                    }
                    catch (Exception xE)
                    {
                        // Any failure outside the per-file handling ends the run; it is recorded
                        // and reported through CopyLog with all sources joined by ';'.
                        Console.Write(xE.ToString());
                        ExceptionManager.AddException(xE);
                        _CopyLog($"Failed copy task for '{string.Join(";", asSourcePaths)}' to '{sDestinationFolder}'");
                    }
                    finally
                    {
                        // The timer stops before the last UpdateProgress, so the final report
                        // flushes the remaining bytes exactly once, and TaskFinished is always
                        // raised.
                        _progressTimer?.Stop();
                        xTaskPool.Stop();

                        UpdateProgress();
                        TaskFinished(this, EventArgs.Empty);
                    }
                });
                return _copyTask;
            }
            finally
            {
                // If the task already ended by the time this runs, the run flag is cleared so
                // later file work sees the run as over.
                if (_copyTask != null && _copyTask.Status != TaskStatus.Running && _copyTask.Status != TaskStatus.WaitingToRun)
                {
                    m_bRun = false;
                }
            }
        }

        /// <summary>
        /// Throws when CanStop is false; otherwise it clears the run flag and blocks until the
        /// background task, including its finally block, has finished.
        /// </summary>
        public override void Stop()
        {
            if (!CanStop)
            {
                throw new ArgumentException(
                    "Stopping is not allowed. The CanStop property was configured to not allow stopping.");
            }

            // Workers notice this at their next check: between files, between chunks, and between
            // directories.
            m_bRun = false;

            _copyTask?.Wait();
        }

        /// <summary>
        /// Copies one top-level directory into a folder of the same name under the destination; its
        /// subdirectories are copied in parallel and its own files are queued alongside them.
        /// </summary>
        private void CopyRecursivly(string sSourcePath, string sDestinationPath)
        {
            // This small pool holds one work item per direct subdirectory plus one per file of
            // this folder.
            TaskPool xTaskPool = new TaskPool(3);
            try
            {
                // Local paths get the "\\?\" extended-length prefix so long paths work; UNC paths
                // are left unchanged.
                if (!sDestinationPath.StartsWith("\\\\"))
                {
                    sDestinationPath = "\\\\?\\" + sDestinationPath;
                }

                if (!sDestinationPath.EndsWith("\\") && !sDestinationPath.EndsWith("/"))
                    sDestinationPath = sDestinationPath + "\\";

                // "combine" the final destination path
                DirectoryInfo xDirInfo = new DirectoryInfo(sSourcePath);
                // Example: source "D:\Data" and destination "E:\Backup\" give
                // "\\?\E:\Backup\Data\" as the target of this tree.
                sDestinationPath = sDestinationPath + xDirInfo.Name + "\\";

                if (!sSourcePath.StartsWith("\\\\"))
                {
                    sSourcePath = "\\\\?\\" + sSourcePath;
                }

                if (!sSourcePath.EndsWith("\\") && !sSourcePath.EndsWith("/"))
                {
                    sSourcePath = sSourcePath + "\\";
                }


                xTaskPool.Start();

                // The paths returned here carry the same "\\?\" prefix as sSourcePath.
                string[] asDirectories = Directory.GetDirectories(sSourcePath);
                int iArrayLenght = asDirectories.Length;
                for (int i = 0; i < iArrayLenght; i++)
                {
                    // A fresh copy of the index per loop pass, so each queued CopyDirChild sees
                    // its own subdirectory and not the final value of i.
                    int iDirIndex = i;
                    xTaskPool.Add(CopyDirChild);
                    continue;

                    void CopyDirChild()
                    {
                        // Every subdirectory gets its own pool of _poolSize workers, and all files
                        // of that subtree are queued to it.
                        TaskPool xTaskPool = new TaskPool(_poolSize);
                        try
                        {
                            xTaskPool.Start();

                            // Entries already start with "\\" when they carry the prefix, so this
                            // never doubles it.
                            if (!asDirectories[iDirIndex].StartsWith("\\\\"))
                            {
                                asDirectories[iDirIndex] = "\\\\?\\" + asDirectories[iDirIndex];
                            }

                            // The top-level source path is passed as the root to cut off, which
                            // keeps relative paths correct at any depth.
                            CopyRecursivly(asDirectories[iDirIndex], xTaskPool, sSourcePath, sDestinationPath);
                        }
                        catch (Exception xE)
                        {
                            Console.Write(xE.ToString());
                            ExceptionManager.AddException(xE);
                            _CopyLog($"Failed recursive copy of '{sSourcePath}' to '{sDestinationPath}'");
                        }
                        finally
                        {
                            xTaskPool.Stop();
                        }
                    }
                }

                // Replacing the path within itself gives an empty string, so this folder's files
                // go straight into sDestinationPath.
                string sNewDestinationPath = sSourcePath.Replace(sSourcePath, "");
                string[] sFiles = Directory.GetFiles(sSourcePath, "*.*", _defaultEnumerationOptions);
                sNewDestinationPath = Path.GetFullPath(sDestinationPath + sNewDestinationPath);
                // CreateDirectory does nothing if the folder already exists, so re-runs over an
                // existing target are allowed.
                Directory.CreateDirectory(sNewDestinationPath);

                foreach (string sOrgFile in sFiles)
                {
                    if (!m_bRun)
                    {
                        break;
                    }

                    string sTempFileOrigin = sOrgFile;

                    if (!sTempFileOrigin.StartsWith("\\\\"))
                    {
                        sTempFileOrigin = "\\\\?\\" + sTempFileOrigin;
                    }

                    string sTemp = Path.Combine(sNewDestinationPath, Path.GetFileName(sTempFileOrigin));

                    if (!sTemp.StartsWith("\\\\"))
                    {
                        sTemp = "\\\\?\\" + sTemp;
                    }

                    xTaskPool.Add(() => { CopyFile(sTempFileOrigin, sTemp); });
                }

                // Waits for the subdirectory units and the files together; an empty folder skips
                // the wait.
                if (iArrayLenght > 0 || sFiles.Length > 0)
                {
                    xTaskPool.WaitForAllTasksToFinish();
                }

                // Timestamps are set only after all content is written, because adding files would
                // change the folder's write time again.
                DirectoryInfo xDirectoryInfo = new DirectoryInfo(sSourcePath);
                Directory.SetCreationTime(sNewDestinationPath, xDirectoryInfo.CreationTime);
                Directory.SetLastAccessTime(sNewDestinationPath, xDirectoryInfo.LastAccessTime);
                Directory.SetLastWriteTime(sNewDestinationPath, xDirectoryInfo.LastWriteTime);
            }
            catch (Exception xE)
            {
                // Errors are logged and not rethrown, so the other top-level directories of the
                // run still get copied.
                Console.Write(xE.ToString());
                ExceptionManager.AddException(xE);
                _CopyLog($"Failed copy task '{sSourcePath}' to '{sDestinationPath}'");
            }
            finally
            {
                xTaskPool.Stop();
            }
        }

        /// <summary>
        /// Depth-first copy of one folder below a top-level directory: all subfolders first, then
        /// this folder's files, queued to the pool it is given.
        /// </summary>
        private void CopyRecursivly(string sDirectoryPath, TaskPool taskPool, string sSourcePath,
            string sDestinationPath)
        {
            try
            {
                if (!sDirectoryPath.EndsWith("\\") && !sDirectoryPath.EndsWith("/"))
                    sDirectoryPath += "\\";

                // Recursion goes into every child before this folder's files are queued, so the
                // deepest folders fill the pool first.
                string[] asDirectories = Directory.GetDirectories(sDirectoryPath);
                foreach (string sDir in asDirectories)
                {
                    // Returning here skips this folder's own files and timestamps as well.
                    if (!m_bRun)
                    {
                        return;
                    }

                    if (!sDir.StartsWith("\\\\"))
                    {
                        CopyRecursivly("\\\\?\\" + sDir, taskPool, sSourcePath, sDestinationPath);
                    }
                    else
                    {
                        CopyRecursivly(sDir, taskPool, sSourcePath, sDestinationPath);
                    }
                }

                // The relative part is found by cutting off the root: "\\?\D:\Data\A\B\" minus
                // "\\?\D:\Data\" gives "A\B\", which is appended to the destination root.
                string sNewDestinationPath = sDirectoryPath.Replace(sSourcePath, "");
                string[] sFiles = Directory.GetFiles(sDirectoryPath, "*.*", _defaultEnumerationOptions);
                sNewDestinationPath = Path.GetFullPath(sDestinationPath + sNewDestinationPath);
                Directory.CreateDirectory(sNewDestinationPath);

                foreach (string s in sFiles)
                {
                    if (!m_bRun)
                    {
                        break;
                    }

                    string sTempFileOrigin = s;

                    if (!sTempFileOrigin.StartsWith("\\\\"))
                    {
                        sTempFileOrigin = "\\\\?\\" + sTempFileOrigin;
                    }

                    string sTemp = Path.Combine(sNewDestinationPath, Path.GetFileName(sTempFileOrigin));

                    if (!sTemp.StartsWith("\\\\"))
                    {
                        sTemp = "\\\\?\\" + sTemp;
                    }

                    taskPool.Add(() => { CopyFile(sTempFileOrigin, sTemp); });
                }

                // Waits for everything queued to the shared pool so far, including files of
                // subfolders, before timestamps are applied.
                if (sFiles.Length > 0)
                {
                    taskPool.SpinWaitForAllTasksToFinish();
                }

                // Applied after the files so their writes do not shift the folder's last write
                // time.
                DirectoryInfo xDirectoryInfo = new DirectoryInfo(sDirectoryPath);
                Directory.SetCreationTime(sNewDestinationPath, xDirectoryInfo.CreationTime);
                Directory.SetLastAccessTime(sNewDestinationPath, xDirectoryInfo.LastAccessTime);
                Directory.SetLastWriteTime(sNewDestinationPath, xDirectoryInfo.LastWriteTime);
            }
            catch (Exception xE)
            {
                ExceptionManager.AddException(xE);
                _CopyLog($"Failed to copy directory '{sDirectoryPath}'");
                // Not rethrown: the parent goes on with the sibling folders and its own files.
            }
        }

        /// <summary>
        /// Copies one file: it may skip the file, copies it by pipelining reads and writes, may
        /// verify the copy by hash, then copies attributes and timestamps; every failure is
        /// recorded in the failed-file list.
        /// </summary>
        private void CopyFile(string sSourcePath, string sDestinationPath)
        {
            if (!m_bRun)
            {
                return;
            }

            // Thumbs.db files are left out completely and are not counted toward progress.
            if (Path.GetFileName(sSourcePath) == "Thumbs.db")
            {
                return;
            }

            FileStream? sourceFileStream = null;
            FileStream? destinationFileStream = null;

            try
            {
                // A skipped file still adds its length to _globalWrite, so the progress total
                // covers skipped bytes as well as copied ones.
                if (File.Exists(sDestinationPath))
                {
                    FileInfo xFileInfo = new FileInfo(sSourcePath);
                    FileInfo xDestFileInfo = new FileInfo(sDestinationPath);

                    // With the time-and-size check off, an existing target is skipped unless
                    // OverrideExisting is set; if it is set, the file is copied again.
                    if (!OnlyCheckFileDiffByLastWriteTimeAndSize)
                    {
                        if (!OverrideExisting)
                        {
                            _progressLock.Enter();
                            _globalWrite += xFileInfo.Length;
                            _progressLock.Exit();
                            return;
                        }
                    }
                    else
                    {
                        // A target is taken as unchanged only when both the last write time and
                        // the byte length are equal.
                        if (xFileInfo.LastWriteTime == xDestFileInfo.LastWriteTime && xFileInfo.Length == xDestFileInfo.Length)
                        {
                            _progressLock.Enter();
                            _globalWrite += xFileInfo.Length;
                            _progressLock.Exit();
                            return;
                        }
                    }
                }

                // Open the source file for reading
                sourceFileStream = new FileStream(sSourcePath, new FileStreamOptions
                {
                    Access = FileAccess.Read,
                    Mode = FileMode.Open,
                    Share = FileShare.None,
                    Options = FileOptions.SequentialScan,
                    BufferSize = 0
                });

                // The length is read once here and bounds both the reader and the writer loop.
                long lSourceLength = sourceFileStream.Length;

                // Create the destination file for writing
                destinationFileStream = new FileStream(sDestinationPath, new FileStreamOptions
                {
                    Access = !ReadBackHash ? FileAccess.Write : FileAccess.Write | FileAccess.Read,
                    Mode = FileMode.Create,
                    Share = FileShare.None,
                    Options = FileOptions.SequentialScan,
                    BufferSize = 0,
                    PreallocationSize = lSourceLength
                });

                // Shared between the reader and writer tasks; the reader may replace it with a new
                // array for the next chunk.
                byte[] acBuffer = Array.Empty<byte>();

                Exception? writeException = null;
                Exception? readException = null;
                // Handshake: the reader sets the write event when a chunk is ready, and the writer
                // sets the read event once it has taken its own copy.
                AutoResetEvent xWriteLockEvent = new AutoResetEvent(false);
                AutoResetEvent xReadLockEvent = new AutoResetEvent(false);
                byte[]? md5OrgFileHash = Array.Empty<byte>();

                // Reader: fills acBuffer chunk by chunk and feeds the MD5 of the source when
                // ReadBackHash is set.
                Task readTask = Task.Run(() =>
                {
                    try
                    {
                        using var md5OrgFile = MD5.Create();

                        long lTransferLenght = 0;

                        // Read the file bitwise while calculating the original md5 hash value for later comparison.
                        int iReadLenght = -1;

                        // The first buffer is one WRSpeed chunk, or the whole file if it is
                        // smaller.
                        if (lSourceLength >= WRSpeed)
                        {
                            acBuffer = new byte[WRSpeed];
                        }
                        else
                        {
                            acBuffer = new byte[lSourceLength];
                        }

                        while (lTransferLenght != lSourceLength && m_bRun)
                        {
                            // Read may return fewer bytes than asked for, and the running total
                            // counts the bytes actually read.
                            lTransferLenght += iReadLenght = sourceFileStream.ReadAtLeast(acBuffer, acBuffer.Length);
                            if (ReadBackHash)
                            {
                                md5OrgFile.TransformBlock(acBuffer, 0, iReadLenght, acBuffer, 0);
                            }

                            // Hands the chunk to the writer; for the last chunk the loop then
                            // leaves without waiting for the writer.
                            xWriteLockEvent.Set();

                            if (lTransferLenght == lSourceLength)
                            {
                                break;
                            }

                            // Waits up to 30 seconds for the writer to copy the buffer before it
                            // is refilled; a timeout fails this file.
                            if (!xReadLockEvent.WaitOne(30000))
                            {
                                throw new Exception("Read lock was not released in time for file: " + sSourcePath);
                            }

                            // Example with a 20,000,000 byte file and WRSpeed 8,388,608: the
                            // chunks are 8,388,608, then 8,388,608, then a new 3,222,784 byte
                            // buffer.
                            if (lSourceLength - lTransferLenght >= WRSpeed)
                            {
                                if (acBuffer.Length != WRSpeed)
                                {
                                    acBuffer = new byte[WRSpeed];
                                }
                            }
                            else
                            {
                                acBuffer = new byte[lSourceLength - lTransferLenght];
                            }
                        }

                        // The source hash is finished only when the run was not stopped; otherwise
                        // md5OrgFileHash stays empty.
                        if (m_bRun && ReadBackHash)
                        {
                            md5OrgFile.TransformFinalBlock([], 0, 0);
                            md5OrgFileHash = md5OrgFile.Hash ?? Array.Empty<byte>();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.ToString());
                        ExceptionManager.AddException(e);
                        readException = e;
                    }
                });

                // Writer: copies each chunk into its own buffer, releases the reader at once, then
                // writes, so reading the next chunk overlaps with writing.
                Task writeTask = Task.Run(() =>
                {
                    try
                    {
                        byte[] acLocalBuffer = Array.Empty<byte>();

                        long lTransferLenght = 0;

                        while (lTransferLenght != lSourceLength && m_bRun)
                        {
                            if (!xWriteLockEvent.WaitOne(30000))
                            {
                                throw new Exception("Write lock was not released in time for file: " + sDestinationPath);
                            }

                            // The local buffer is reallocated only when the chunk size changes,
                            // normally just for the last chunk.
                            if (acLocalBuffer.Length != acBuffer.Length)
                            {
                                acLocalBuffer = new byte[acBuffer.Length];
                            }

                            Buffer.BlockCopy(acBuffer, 0, acLocalBuffer, 0, acLocalBuffer.Length);
                            xReadLockEvent.Set();

                            destinationFileStream.Write(acLocalBuffer, 0, acLocalBuffer.Length);
                            lTransferLenght += acLocalBuffer.Length;

                            // Progress counts bytes written, not bytes read.
                            _progressLock.Enter();
                            _globalWrite += acLocalBuffer.Length;
                            _progressLock.Exit();
                        }

                        // A stopped copy deletes its partial target, so no truncated file is left
                        // behind.
                        if (!m_bRun)
                        {
                            destinationFileStream.Close();
                            File.Delete(sDestinationPath);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.ToString());
                        ExceptionManager.AddException(e);
                        writeException = e;
                    }
                });

                // Both tasks must end before the streams are checked or closed.
                readTask.Wait();
                writeTask.Wait();

                // A write error is recorded first when both tasks failed; either way the file goes
                // into the failed list and no hash check runs.
                if (writeException != null || readException != null)
                {
                    if (writeException != null)
                    {
                        ExceptionManager.AddException(writeException);
                    }
                    else if (readException != null)
                    {
                        ExceptionManager.AddException(readException);
                    }

                    m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
                    _CopyLog($"Failed to copy file '{sSourcePath}' to '{sDestinationPath}'");
                    return;
                }

                // The source is closed before the read-back, so its handle is not held during
                // verification.
                sourceFileStream.Close();
                sourceFileStream.Dispose();
                sourceFileStream = null;

                if (!m_bRun)
                {
                    return;
                }

                // Re-reads the target from the start and hashes it; this needs the read access
                // added when the destination was opened.
                if (ReadBackHash)
                {
                    using var md5NewFile = MD5.Create();

                    // The read-back is bounded by the written length of the target, not by the
                    // length of the source.
                    destinationFileStream.Position = 0;
                    lSourceLength = destinationFileStream.Length;

                    long lTransferLenght = 0;
                    int iReadLenght = -1;

                    while (lTransferLenght != lSourceLength && m_bRun)
                    {
                        lTransferLenght += iReadLenght =
                            destinationFileStream.Read(acBuffer, 0, acBuffer.Length);
                        md5NewFile.TransformBlock(acBuffer, 0, iReadLenght, acBuffer, 0);

                        if (lTransferLenght == lSourceLength)
                        {
                            break;
                        }

                        // After the first read, which uses whatever size acBuffer has left, each
                        // chunk is at most WRSpeed bytes long.
                        if (lSourceLength - lTransferLenght >= WRSpeed)
                        {
                            acBuffer = new byte[WRSpeed];
                        }
                        else
                        {
                            acBuffer = new byte[lSourceLength - lTransferLenght];
                        }
                    }

                    if (m_bRun)
                    {
                        md5NewFile.TransformFinalBlock([], 0, 0);
                    }

                    // Compare Hashvalues
                    if (!m_bRun || !((md5NewFile.Hash ?? Array.Empty<byte>()).SequenceEqual(md5OrgFileHash)))
                    {
                        // A stop during verification is also recorded as a failed file, next to a
                        // real hash mismatch.
                        m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
                        _CopyLog($"Failed to copy file, hash is not the same after copy: '{sSourcePath}' to '{sDestinationPath}'");
                        return;
                    }
                }
            }
            catch (Exception xE)
            {
                ExceptionManager.AddException(xE);
                m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
                _CopyLog($"Failed to copy file '{sSourcePath}' to '{sDestinationPath}'");
                return;
            }
            finally
            {
                // Runs on every path, including the early returns, so neither file handle is left
                // open.
                if (sourceFileStream != null)
                {
                    sourceFileStream.Close();
                    sourceFileStream.Dispose();
                    sourceFileStream = null;
                }

                if (destinationFileStream != null)
                {
                    destinationFileStream.Close();
                    destinationFileStream.Dispose();
                    destinationFileStream = null;
                }
            }

            // A stopped run leaves attributes and times unchanged.
            if (!m_bRun)
            {
                return;
            }

            try
            {
                // Attributes are set before the times, and the source's last write time is copied
                // so that the next run's time-and-size check sees the file as unchanged.
                FileAttributes newAttr = ChangeAttributes(File.GetAttributes(sSourcePath));
                File.SetAttributes(sDestinationPath, newAttr);
                File.SetCreationTime(sDestinationPath, File.GetCreationTime(sSourcePath));
                File.SetLastWriteTime(sDestinationPath, File.GetLastWriteTime(sSourcePath));
            }
            catch (Exception xE)
            {
                ExceptionManager.AddException(xE);
                m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
                _CopyLog($"Failed to copy file '{sSourcePath}' to '{sDestinationPath}'");
            }
        }

        /// <summary>
        /// Applies "Name=value" strings such as "PoolSize=8" or "ReadBackHash=false"; other objects
        /// are ignored, and a value that cannot be parsed throws.
        /// </summary>
        public override void Configure(params object[] axParameters)
        {
            foreach (object o in axParameters)
            {
                if (o is not string s)
                {
                    continue;
                }

                if (s.StartsWith("CanStop"))
                {
                    // Splits at the first '=' only; the names are matched by prefix in this order.
                    CanStop = bool.Parse(s.Split(['='], 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
                else if (s.StartsWith("OverrideExisting"))
                {
                    OverrideExisting = bool.Parse(s.Split(['='], 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
                else if (s.StartsWith("ProgressReportRate"))
                {
                    // Takes effect only if set before the first run, because the timer interval is
                    // fixed when the timer is created.
                    ReportRate = int.Parse(s.Split(['='], 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
                else if (s.StartsWith("PoolSize"))
                {
                    _poolSize = int.Parse(s.Split(['='], 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
                else if (s.StartsWith("ReadBackHash"))
                {
                    ReadBackHash = bool.Parse(s.Split(['='], 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
                else if (s.StartsWith("OnlyCheckFileDiffByLastWriteTimeAndSize"))
                {
                    OnlyCheckFileDiffByLastWriteTimeAndSize = bool.Parse(s.Split(['='], 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
            }
        }

        /// <summary>
        /// Builds a new value from only the flags that FileAttributes defines and that orgAttr
        /// contains.
        /// </summary>
        private FileAttributes ChangeAttributes(FileAttributes orgAttr)
        {
            FileAttributes resultAttr = FileAttributes.None;
            foreach (FileAttributes attr in FileAttributeArray)
            {
                if (orgAttr.HasFlag(attr))
                {
                    resultAttr |= attr;
                }
            }

            return resultAttr;
        }

        /// <summary>
        /// Turns the bytes collected since the last call into megabytes, adds them to the running
        /// Progress and raises ProgressChanged with the delta and the total.
        /// </summary>
        private void UpdateProgress()
        {
            _progressLock.Enter();
            // Reading and zeroing happen under one lock, so no bytes from a concurrent writer are
            // lost; for example, 3,145,728 bytes report as 3.
            var megsCopied = _globalWrite / 1024 / 1024;
            _globalWrite = 0;
            _progressLock.Exit();

            Progress += megsCopied;

            ProgressChanged(this, [megsCopied, Progress]);
        }

        /// <summary>
        /// Puts the current local time, formatted by ToValidFilenameTime, in brackets before each
        /// log line.
        /// </summary>
        private void _CopyLog(string info)
        {
            CopyLog(this, "[" + DateTime.Now.ToValidFilenameTime() + "] " + info);
        }

        /// <summary>
        /// Runs on a timer thread every ReportRate milliseconds while a copy is active.
        /// </summary>
        private void Timer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateProgress();
        }
    }
}
