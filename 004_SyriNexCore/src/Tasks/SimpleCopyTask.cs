/*
 * Copies a set of files and folder trees to a destination folder on a background task, reading and
 * writing each file in chunks and counting the bytes written. Start checks a '|'-separated source
 * list, sizes the chunk from the source drive or a fixed network value, and sorts the sources into
 * folders and files. The task copies folders first, each top-level subfolder on its own task, then
 * single files. A timer turns the byte counter into megabyte progress events, and a final update
 * reports whatever is left. Files whose copy throws are collected, so RetryFailedFiles can start a
 * second pass that copies each one to its recorded destination.
 */
using System.Collections.Concurrent;
using SyriNex.Core.LibTools;
using System.Runtime.InteropServices;

namespace SyriNex.Core.Tasks;

public class SimpleCopyTask : CopyTask
{
    /// <summary>
    /// Only one copy task per instance; Start and StartRetry refuse to begin while this task is in
    /// the Running state.
    /// </summary>
    private Task? m_xCopyTask;
    /// <summary>
    /// Bytes written, or skipped as already present, since the last progress report; UpdateProgress
    /// converts this value to megabytes and resets it.
    /// </summary>
    private decimal m_dGlobalWrite      = 0;
    private readonly object m_xGlobalWriteLock = new();
    /// <summary>
    /// Stop flag read by the copy loops between folders, files and chunks; clearing it makes each
    /// loop leave at its next check.
    /// </summary>
    private bool   m_bRun               = false;
    private System.Timers.Timer? xTimer;

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public override event EventHandler TaskBegins = (e, h) => { };
    public override event EventHandler TaskFinished = (e, h) => { };
    public override event EventHandler<object[]> ProgressChanged = (e, h) => { };
    public override event EventHandler<string> CurrentSourcePathChanged = (e, h) => { };
    public override event EventHandler<string> CurrentFile = (e, h) => { };

    public SimpleCopyTask()
    {
        // Progress interval in milliseconds for the report timer; Configure can change it before a
        // later Start.
        ReportRate = 1000;
        CanStop = true;
        CanPause = false;
        OverrideExisting = false;
    }

    #region Copy
    public override (bool, string) Start(params object[] axParameters)
    { 
        try
        {
            // Only a task in the Running state blocks a new start; otherwise the field is
            // overwritten by the new run.
            if (m_xCopyTask != null && m_xCopyTask.Status == TaskStatus.Running)
                return (false, "The task is already running.");

            m_bRun = true;
            // Parameter [0] is a '|'-separated list of source paths and [1] is the destination
            // folder; both must be non-blank strings.
            if (axParameters.Count() < 2)
                throw new ArgumentOutOfRangeException("There needs to be at least 1 origin file and a destination folder.");
            if (axParameters.Take(2).Any(s => !(s is string) || string.IsNullOrWhiteSpace((string)s)))
                throw new ArgumentNullException("One of the given paths is null or empty.");

            // Empty entries are dropped, so "a||b|" yields two sources.
            string[] asSourcePaths = ((string)axParameters[0]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            string sDestinationFolder = (string)axParameters[1];

            bool bCreateFolder = false;
            if (axParameters.Count() > 2 && axParameters[2] is bool)
                bCreateFolder = (bool)axParameters[2];

            if (asSourcePaths.Length == 0)
                throw new ArgumentOutOfRangeException("At least one source file needs to be provided.");
            if (string.IsNullOrWhiteSpace(sDestinationFolder))
                throw new ArgumentNullException("A destinationfolder needs to be provided.");

            // The failed list is cleared on each new run, so only the latest run's failures are
            // left for retry.
            m_lsFailedFiles.Clear();
            // A trailing backslash is added so file names can be appended directly, e.g. "D:\out"
            // becomes "D:\out\".
            if (!sDestinationFolder.EndsWith("\\") && !sDestinationFolder.EndsWith("/"))
                sDestinationFolder += "\\";
            // A path that starts with two backslashes but not with the long-path prefix is treated
            // as a UNC network share.
            if (sDestinationFolder.StartsWith(@"\\") && !sDestinationFolder.StartsWith(@"\\?\"))
                IsNetworkDestination = true;
            m_sDestinationCache = sDestinationFolder;

            List<string> lsDirectories = new();
            List<string> lsFiles = new();
            foreach (string sPath in asSourcePaths)
            {
                try
                {
                    // Network sources use a fixed 4 MB chunk. WRSpeed is set for each source in
                    // turn, so the value from the last source is used for the whole copy.
                    if (sPath.StartsWith(@"\\") && !sPath.StartsWith(@"\\?\"))
                    {
                        IsNetworkSource = true;
                        WRSpeed = 4096 * 1024; //4MB/s
                    }
                    else
                    {
                        GetDiskFreeSpace(Path.GetPathRoot(sPath), out ulong uiSectorsPerCluster, out ulong uiBytesPerSector, out ulong uiNumberOfFreeClusters, out ulong uiTotalNumberOfClusters);
                        // The local chunk size is the cluster size times 256; e.g. 8 sectors per
                        // cluster of 512 bytes gives 4096 × 256 = 1,048,576 bytes.
                        WRSpeed = (int)(uiSectorsPerCluster * uiBytesPerSector) * 256;
                    }

                    FileAttributes xOriginAttributes = File.GetAttributes(sPath);
                    if (xOriginAttributes.HasFlag(FileAttributes.Directory))
                        lsDirectories.Add(sPath);
                    else
                        lsFiles.Add(sPath);
                }
                catch (FileNotFoundException)
                {
                    // Only FileNotFoundException is reworded; other errors from the attribute
                    // lookup leave Start unchanged.
                    throw new ArgumentException("The given path '" + sPath + "' is not valid");
                }
            }

            if (bCreateFolder && !Directory.Exists(sDestinationFolder))
                Directory.CreateDirectory(sDestinationFolder);

            // The timer fires on a pool thread every ReportRate milliseconds, or 1000 if none is
            // set, and calls UpdateProgress while the copy runs.
            xTimer = new System.Timers.Timer(ReportRate ?? 1000);
            xTimer.Elapsed += Timer_Tick;

            // Start returns as soon as this task is scheduled. Any exception inside is logged and
            // ends the run without raising TaskFinished.
            m_xCopyTask = Task.Run(() =>
            {
                try
                {
                    //begin
                    Progress = 0;
                    TaskBegins(this, EventArgs.Empty);
                    xTimer.Start();
                    // All folder sources are copied before any single-file source.
                    foreach (string sSourcePath in lsDirectories)
                    {
                        CurrentSourcePathChanged(this, sSourcePath);
                        CopyRecursivly(sSourcePath, sDestinationFolder);
                    }
                    foreach (string sSourcePath in lsFiles)
                    {
                        CurrentSourcePathChanged(this, sSourcePath);
                        // Single files go straight into the destination folder under their own
                        // names.
                        CopyFile(sSourcePath, sDestinationFolder + Path.GetFileName(sSourcePath));
                    }
                    //finalize
                    xTimer?.Stop();
                    // After the timer stops, this update reports the bytes written since the last
                    // tick.
                    UpdateProgress();
                    TaskFinished(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    ExceptionManager.AddException(e);
                }
            });
            return (true, "");
        }
        finally
        {
            // If no task was scheduled, or it has already ended (for example after a validation
            // exception), the run flag is cleared; a scheduled task keeps it set.
            if (m_xCopyTask == null || m_xCopyTask != null && m_xCopyTask.Status != TaskStatus.Running && m_xCopyTask.Status != TaskStatus.WaitingToRun)
            {
                m_bRun = false;
            }
        }

    }

    /// <summary>
    /// Retry counterpart of Start: [0] and [1] are parallel '|'-separated lists, and source i is
    /// copied to destination i with no folder handling. The destination list needs at least as many
    /// entries as the source list; a shorter list makes the index fail inside the task, where the
    /// error is logged.
    /// </summary>
    private (bool, string) StartRetry(params object[] axParameters)
    {
        try
        {
            if (m_xCopyTask != null && m_xCopyTask.Status == TaskStatus.Running)
                return (false, "The task is already running.");

            m_bRun = true;
            if (axParameters.Count() < 2)
                throw new ArgumentOutOfRangeException("There needs to be at least 1 origin file and a destination folder.");
            if (axParameters.Any(s => !(s is string) || string.IsNullOrWhiteSpace((string)s)))
                throw new ArgumentNullException("One of the given paths is null or empty.");

            string[] asSourcePaths = ((string)axParameters[0]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            string[] asDestinationPaths = ((string)axParameters[1]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            if (asSourcePaths.Length == 0)
                throw new ArgumentOutOfRangeException("At least one source file needs to be provided.");
            if (asDestinationPaths.Length == 0)
                throw new ArgumentNullException("At least one destination path needs to be provided.");

            // Cleared after RetryFailedFiles has built its strings, so files that fail again are
            // collected afresh.
            m_lsFailedFiles.Clear();
            // The chunk size is taken from the first source path only.
            if (asSourcePaths[0].StartsWith(@"\\") && !asSourcePaths[0].StartsWith(@"\\?\"))
            {
                IsNetworkSource = true;
                WRSpeed = 4096 * 1024; //4MB/s
            }
            else
            {
                GetDiskFreeSpace(Path.GetPathRoot(asSourcePaths[0]), out ulong uiSectorsPerCluster, out ulong uiBytesPerSector, out ulong uiNumberOfFreeClusters, out ulong uiTotalNumberOfClusters);
                WRSpeed = (int)(uiSectorsPerCluster * uiBytesPerSector) * 256;
            }

            xTimer = new System.Timers.Timer(ReportRate ?? 1000);
            xTimer.Elapsed += Timer_Tick;

            m_xCopyTask = Task.Run(() =>
            {
                try
                {
                    //begin
                    Progress = 0;
                    TaskBegins(this, EventArgs.Empty);
                    xTimer.Start();
                    int iCount = asSourcePaths.Length;
                    for (int i = 0; i < iCount; i++)
                    {
                        CurrentSourcePathChanged(this, asSourcePaths[i]);
                        CopyFile(asSourcePaths[i], asDestinationPaths[i]);
                    }
                    //finalize
                    xTimer?.Stop();
                    UpdateProgress();
                    TaskFinished(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    Console.Write(e.ToString());
                    ExceptionManager.AddException(e);
                }
            });
            return (true, "");
        }
        finally
        {
            if (m_xCopyTask == null || m_xCopyTask != null && m_xCopyTask.Status != TaskStatus.Running && m_xCopyTask.Status != TaskStatus.WaitingToRun)
            {
                m_bRun = false;
            }
        }

    }

    /// <summary>
    /// Blocks until the copy task ends; a file in progress stops after its current chunk.
    /// </summary>
    public override void Stop()
    {
        if (!CanStop) throw new ArgumentException("Stopping is not allowed. The CanStop property was configured to not allow stopping.");
        m_bRun = false;
        m_xCopyTask?.Wait();
    }

    /// <summary>
    /// Copies the folder sSourcePath into sDestinationPath as a subfolder of the same name, e.g.
    /// C:\data into D:\out\ lands in D:\out\data\. Both paths get the \\?\ long-path prefix unless
    /// they already start with two backslashes. Each immediate subfolder is copied on its own task
    /// while the root's files are copied on this thread, and the method then waits for all the
    /// subfolder tasks.
    /// </summary>
    private void CopyRecursivly(string sSourcePath, string sDestinationPath)
    {
        try
        {
            if (!sDestinationPath.StartsWith(@"\\"))
                sDestinationPath = @"\\?\" + sDestinationPath;
            if (!sDestinationPath.EndsWith(@"\") && !sDestinationPath.EndsWith(@"/"))
                sDestinationPath += @"\";
            // sDestinationPath is now the target root, e.g. \\?\D:\out\data\.
            sDestinationPath += new DirectoryInfo(sSourcePath).Name + @"\";

            if (!sSourcePath.StartsWith(@"\\"))
                sSourcePath = @"\\?\" + sSourcePath;
            if (!sSourcePath.EndsWith(@"\") && !sSourcePath.EndsWith(@"/"))
                sSourcePath += @"\";

            string[] asDirectories = Directory.GetDirectories(sSourcePath);
            int iCount = asDirectories.Length;
            Task[] axTasks = new Task[iCount];
            for (int i = 0; i < iCount; i++)
            {
                int index = i;
                axTasks[index] = Task.Run(() =>
                {
                    try
                    {
                        if (!asDirectories[index].StartsWith(@"\\"))
                            asDirectories[index] = @"\\?\" + asDirectories[index];
                        // A folder that fails inside the tree is logged by CopyDirectory itself;
                        // sibling subfolders keep copying.
                        CopyDirectory(asDirectories[index]);
                    }
                    catch (Exception e)
                    {
                        Console.Write(e.ToString());
                        ExceptionManager.AddException(e);
                    }
                });
            }

            // Works depth-first, copying every child folder of sDirectoryPath before its own
            // files. The target folder is found by removing the source root prefix, e.g.
            // \\?\C:\data\a\b\ leaves a\b\, which maps to \\?\D:\out\data\a\b\.
            void CopyDirectory(string sDirectoryPath)
            {
                try
                {
                    if (!sDirectoryPath.EndsWith(@"\") && !sDirectoryPath.EndsWith(@"/"))
                        sDirectoryPath += @"\";
                    string[] asDirectories = Directory.GetDirectories(sDirectoryPath);
                    foreach (string sDirectory in asDirectories)
                    {
                        if (!m_bRun) break;

                        if (!sDirectory.StartsWith(@"\\"))
                            CopyDirectory(@"\\?\" + sDirectory);
                        else
                            CopyDirectory(sDirectory);
                    }

                    string sCombinedDestinationPath = sDirectoryPath.Replace(sSourcePath, "");
                    string[] asFiles = Directory.GetFiles(sDirectoryPath, "*.*", SearchOption.TopDirectoryOnly);
                    Directory.CreateDirectory((sCombinedDestinationPath = Path.GetFullPath(sDestinationPath + sCombinedDestinationPath)));
                    foreach (string sOriginPath in asFiles)
                    {
                        if (!m_bRun) break;
                        string sSourceFilePath = sOriginPath;
                        if (!sSourceFilePath.StartsWith(@"\\"))
                            sSourceFilePath = @"\\?\" + sSourceFilePath;
                        string destinationPath = Path.Combine(sCombinedDestinationPath, Path.GetFileName(sSourceFilePath));
                        if (!destinationPath.StartsWith(@"\\"))
                            destinationPath = @"\\?\" + destinationPath;
                        CopyFile(sSourceFilePath, destinationPath);
                    }

                }
                catch (Exception e)
                {
                    // Logged and not rethrown, so the parent goes on with the sibling folders
                    // and its own files.
                    Console.Write(e.ToString());
                    ExceptionManager.AddException(e);
                }
            }

            // Replacing the root with itself gives an empty string, so root-level files go
            // directly into the target root.
            string sCombinedDestinationPath = sSourcePath.Replace(sSourcePath, "");
            string[] asFiles = Directory.GetFiles(sSourcePath, "*.*", SearchOption.TopDirectoryOnly);
            Directory.CreateDirectory((sCombinedDestinationPath = Path.GetFullPath(sDestinationPath + sCombinedDestinationPath)));
            foreach (string sOriginPath in asFiles)
            {
                if (!m_bRun) break;
                string sSourceFilePath = sOriginPath;
                if (!sSourceFilePath.StartsWith(@"\\"))
                    sSourceFilePath = @"\\?\" + sSourceFilePath;
                string destinationPath = Path.Combine(sCombinedDestinationPath, Path.GetFileName(sSourceFilePath));
                if (!destinationPath.StartsWith(@"\\"))
                    destinationPath = @"\\?\" + destinationPath;
                CopyFile(sSourceFilePath, destinationPath);
            }

            // The subfolder tasks catch their own exceptions, so this only blocks until they
            // finish.
            Task.WaitAll(axTasks);
        }
        catch (Exception e)
        {
            Console.Write(e.ToString());
            ExceptionManager.AddException(e);
        }
    }

    /// <summary>
    /// Copies one file in chunks of at most WRSpeed bytes and adds every written byte to
    /// m_dGlobalWrite. An existing destination is skipped unless OverrideExisting is set, but its
    /// source size is still counted so the progress total includes it. Any exception records the
    /// source and destination pair in the failed list instead of propagating.
    /// </summary>
    private void CopyFile(string sSourcePath, string sDestinationPath)
    {
        bool bDestinationCreated = false;
        try
        {
            if (File.Exists(sDestinationPath) && !OverrideExisting)
            {
                long iExistingLength = new FileInfo(sSourcePath).Length;
                lock (m_xGlobalWriteLock)
                    m_dGlobalWrite += iExistingLength;
                return;
            }

            CurrentFile?.Invoke(this, sSourcePath);
            using FileStream xSourceFileStream = new(sSourcePath, FileMode.Open, FileAccess.Read);
            long iLength = xSourceFileStream.Length;

            using FileStream xDestinationFileStream = new(sDestinationPath, FileMode.Create, FileAccess.Write);
            bDestinationCreated = true;
            // The first buffer holds the whole file when the file is smaller than a chunk. An
            // empty file gets a zero-length buffer, whose read returns 0 and ends the loop at
            // once.
            byte[] asByteArray = new byte[iLength >= WRSpeed ? WRSpeed : iLength];
            long iReadBytes = 0;
            int iBytesRead = -1;
            while (iBytesRead != 0 && m_bRun)
            { //While needed bytes are not read
                iReadBytes += iBytesRead = xSourceFileStream.Read(asByteArray, 0, asByteArray.Length);
                xDestinationFileStream.Write(asByteArray, 0, iBytesRead);
                lock (m_xGlobalWriteLock)
                    m_dGlobalWrite += iBytesRead;
                // With WRSpeed at 1 MB, a 2.5 MB file is read as 1 MB, 1 MB and 0.5 MB; the buffer
                // then shrinks to zero length, and that read returns 0 and ends the loop.
                if (iLength - iReadBytes > WRSpeed)
                    asByteArray = new byte[WRSpeed];
                else if (iLength - iReadBytes >= 0) //Truncate size to not read too far
                    asByteArray = new byte[iLength - iReadBytes];
                else
                    break; //safety to break if size was truncated
            }
            if (iReadBytes < iLength)
                throw new OperationCanceledException();
        }
        catch
        {
            if (bDestinationCreated)
            {
                try { File.Delete(sDestinationPath); } catch { }
            }
            m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
        }
    }
    #endregion

    #region Tasks
    /// <summary>
    /// Joins the recorded pairs into two parallel '|'-separated strings, e.g. sources "a|b" and
    /// destinations "x|y", and hands them to StartRetry, which starts a fresh run over just those
    /// files.
    /// </summary>
    public override (bool, string) RetryFailedFiles()
    {
        if (m_lsFailedFiles.Count == 0)
            return (true, "No files for retry");

        string sSourcePaths = m_lsFailedFiles[0].Item1;
        string sDestinationPaths = m_lsFailedFiles[0].Item2;
        int iCount = m_lsFailedFiles.Count;
        for (int i = 1; i < iCount; i++)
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

    /// <summary>
    /// Returns the same list instance that the copy methods add to, not a snapshot.
    /// </summary>
    public override ConcurrentList<(string, string)> GetFailedFiles()
    {
        return m_lsFailedFiles;
    }

    /// <summary>
    /// Each string setting has the form "Name=value" and is matched by prefix; splitting into at
    /// most two parts keeps any further '=' in the value. Non-string arguments and unknown names
    /// are ignored, and a value that cannot be parsed throws a FormatException.
    /// </summary>
    public override void Configure(params object[] axParameters)
    {
        foreach (object obj in axParameters)
        {
            if (obj is string)
            {
                string sString = (string)obj;
                if (sString.StartsWith("CanStop"))
                    CanStop = Boolean.Parse(sString.Split('=', 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                else if (sString.StartsWith("CanPause"))
                    CanPause = Boolean.Parse(sString.Split('=', 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                else if (sString.StartsWith("OverrideExisting"))
                    OverrideExisting = Boolean.Parse(sString.Split('=', 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                else if (sString.StartsWith("ProgressReportRate"))
                    ReportRate = Int32.Parse(sString.Split('=', 2, StringSplitOptions.RemoveEmptyEntries)[1]);
            }
        }
    }
    #endregion

    /// <summary>
    /// Converts the bytes counted since the last call to megabytes of 1024 × 1024 bytes, e.g.
    /// 5,242,880 bytes gives 5. It adds that to Progress and raises ProgressChanged with both the
    /// increment and the running total.
    /// </summary>
    private void UpdateProgress()
    {
        decimal dDataInMegaByte;
        lock (m_xGlobalWriteLock)
        {
            dDataInMegaByte = m_dGlobalWrite / 1024 / 1024;
            m_dGlobalWrite = 0;
        }
        Progress += dDataInMegaByte;
        ProgressChanged(this, [dDataInMegaByte, Progress]);
    }

    private void Timer_Tick(Object sender, System.Timers.ElapsedEventArgs e)
    {
        UpdateProgress();
    }

}
