/*
 * Copies a set of source files and folder trees into one destination folder on a background task,
 * and reports progress in megabytes. Start checks the '|'-separated sources and sorts them into
 * folders and files. A Task.Run then sums all byte sizes into Max, raises TaskBegins, copies
 * folders through CopyRecursivly and files through CopyFile, and ends with a last UpdateProgress.
 * Every copy adds its bytes to the shared m_dGlobalRead counter. UpdateProgress turns that counter
 * into megabytes, adds it to Progress and resets it, driven by the timer when ReportRate is above
 * zero or by the copy loop when it is zero. Configure must run before Start, because Start reads
 * ReportRate when it builds the timer.
 */
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
namespace SyriNex.Core.Tasks;

using SyriNex.Core.LibTools;

using SyriNex.Core.Tasks;
using System;
using System.Collections.Concurrent;
using System.Reflection.Metadata;
using System.Timers;

/// <summary>
/// A robust asynchronous visual file operator used to copy or move files/directories.
/// </summary>
public class ReportCopyTask : ITask
{
    /// <summary>
    /// Every defined FileAttributes value, enumerated once and reused by ChangeAttributes for each
    /// copied file.
    /// </summary>
    private static readonly Array FileAttributeArray = Enum.GetValues(typeof(FileAttributes));

    private ETaskState _State = ETaskState.Idle;
    private Task m_xCopyTask;
    /// <summary>
    /// Bytes copied since the last UpdateProgress call; the copy loops, including several folder
    /// tasks at once, add to it, and UpdateProgress reads and resets it.
    /// </summary>
    private decimal m_dGlobalRead;
    private readonly object m_xReadLock = new object();
    /// <summary>
    /// Set by Start and cleared by Stop; the copy code checks it before each subfolder, each file
    /// and each chunk, so clearing it ends the work early.
    /// </summary>
    private bool m_bRun;
    /// <summary>
    /// Exists only when ReportRate is above zero; it is started after the sizes are summed and
    /// stopped once all copying is done.
    /// </summary>
    private Timer xTimer;

    /// <summary>
    /// Gets the latest state of the copy task.
    /// </summary>
    public ETaskState State
    {
        get
        {
            return _State;
        }
        // Every assignment raises StateChanged, even when the value does not change; Running and
        // Finished are set on the background thread, so handlers run there.
        private set
        {
            _State = value;

            StateChanged(this, _State);
        }
    }

    #region --- Interface Properties ---

    public decimal Min { get; private set; }
    public decimal Progress { get; private set; }
    public decimal Max { get; private set; }

    /// <summary>
    /// Number of single files given to be copied.
    /// </summary>
    public long FilesToCopy { get; private set; }
    /// <summary>
    /// Timer interval in milliseconds, set through Configure with "ProgressReportRate"; zero
    /// switches reporting to the copy loop in CopyFile.
    /// </summary>
    public int ReportRate { get; protected set; }
    public bool OverrideExisting { get; private set; }

    /// <summary>
    /// Defaults to true; Stop throws while it is false.
    /// </summary>
    public bool CanStop { get; private set; } = true;
    public bool CanPause { get; private set; }

    #endregion

    #region --- Events ---

    /// <summary>
    /// Send after all progress has been calculated, but before copying has started.
    /// </summary>
    public event EventHandler TaskBegins = delegate { };
    /// <summary>
    /// Triggered when the task has been finished copying all content successfully or has been stopped.
    /// </summary>
    public event EventHandler TaskFinished = delegate { };
    /// <summary>
    /// Triggered every time progress has been increased.
    /// </summary>
    public event EventHandler<object[]> ProgressChanged = delegate { };
    /// <summary>
    /// Send every time a new directory or file begins to be processed.
    /// </summary>
    public event EventHandler<string> CurrentSourcePathChanged = delegate { };
    public event Action<ReportCopyTask> FileCopied = delegate { };
    public event EventHandler<ETaskState> StateChanged = delegate { };

    #endregion

    #region --- Methods to override ---

    /// <summary>
    /// Pausing is not supported; CanPause is only stored by Configure and is not read here.
    /// </summary>
    public void Pause() => throw new NotImplementedException();
    public void Resume() => throw new NotImplementedException();

    /// <summary>
    /// Starts the copy process.
    /// </summary>
    /// <param name="axParameters">[0]Files/Directories to copy seperated by '|'. [1]DestinationPath(ends with '\' or '/'). [2]If set to true the destination folder gets created.</param>
    /// <returns>True, if copy process was started. False, if the task is already running.</returns>
    public (bool, string) Start(params object[] axParameters)
    {
        // The finally block clears m_bRun when no background task is running or queued, for
        // example when one of the checks below throws before Task.Run.
        try
        {
            // Only a Running status refuses a new start; a finished or faulted earlier task lets
            // Start run again and replace it.
            if (m_xCopyTask != null && m_xCopyTask.Status == TaskStatus.Running)
                return (false, "The task is already running.");

            m_bRun = true;

            // At least two parameters are needed, and the first two must be non-blank strings: the
            // source list and the destination folder.
            if (axParameters.Count() < 2)
                throw new ArgumentOutOfRangeException($"There needs to be at least 1 origin file and a destination folder.");
            if (axParameters.Take(2).Any(s => !(s is string) || string.IsNullOrWhiteSpace(s as string)))
                throw new ArgumentNullException("One of the given paths is null or empty.");

            // Empty entries are dropped, so "a.txt||b.txt" yields two sources, while "|" yields
            // none and is rejected below.
            var lsFilePaths = (axParameters[0] as string).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            var sDestinationFolder = axParameters[1] as string;

            bool bCreateDestination = false;

            // The third parameter counts only when it is an actual bool; any other type leaves the
            // destination uncreated.
            if (axParameters.Count() > 2 && axParameters[2] is bool) bCreateDestination = (bool)axParameters[2];

            if (lsFilePaths.Length == 0)
                throw new ArgumentOutOfRangeException($"At least one source file needs to be provided.");

            if (string.IsNullOrWhiteSpace(sDestinationFolder))
                throw new ArgumentNullException($"A destinationfolder needs to be provided.");

            // "D:\Out" becomes "D:\Out\", so that file destinations can be built by plain
            // concatenation further down.
            if (!sDestinationFolder.EndsWith(@"\") && !sDestinationFolder.EndsWith("/"))
                sDestinationFolder += @"\";

            State = ETaskState.Scanning;

            //Folders copied recursivly at start
            var lsDirectories = new List<string>();
            var lsFiles = new List<string>();

            foreach (var sPath in lsFilePaths)
            {
                try
                {
                    // A missing file raises FileNotFoundException, which is rethrown as
                    // ArgumentException; other exceptions, such as one for a missing parent
                    // folder, pass through unchanged.
                    var xAttr = File.GetAttributes(sPath);

                    if (xAttr.HasFlag(FileAttributes.Directory))
                    {
                        lsDirectories.Add(sPath);
                    }
                    else
                    {
                        lsFiles.Add(sPath);
                    }
                }
                catch (FileNotFoundException)
                {
                    throw new ArgumentException("The given path '" + sPath + "' is not valid");
                }
            }

            // Without the flag a missing destination is not created here, and the error shows up
            // later inside the background task.
            if (bCreateDestination && !Directory.Exists(sDestinationFolder))
                Directory.CreateDirectory(sDestinationFolder);

            // Counts only the loose files that were passed in, not the files inside the listed
            // folders.
            FilesToCopy = lsFiles.Count;

            xTimer?.Dispose();
            xTimer = null;

            if (ReportRate > 0)
            {
                // Each Start builds a new timer, but it only starts ticking once Max is known.
                xTimer = new Timer(ReportRate);
                xTimer.Elapsed += Timer_Tick;
            }

            // From here on the work runs on the thread pool. An exception is written to the
            // console and to ExceptionManager and is not rethrown; the timer is stopped, State
            // returns to Idle and TaskFinished is raised.
            m_xCopyTask = Task.Run(() =>
            {
                try
                {
                    State = ETaskState.Running;

                    long lTotalFileLength = 0;
                    // Sums every file under each folder at any depth, so Max covers the whole tree
                    // that CopyRecursivly will walk.
                    foreach (var s in lsDirectories)
                        lTotalFileLength += new DirectoryInfo(s).EnumerateFiles("*.*", SearchOption.AllDirectories).Sum((xFile) => xFile.Length);

                    foreach (var s in lsFiles) lTotalFileLength += new FileInfo(s).Length;

                    Min = 0;
                    // Decimal division keeps fractions: 1572864 bytes gives a Max of 1.5.
                    Max = (decimal)lTotalFileLength / 1024 / 1024;
                    Progress = 0;

                    TaskBegins(this, EventArgs.Empty);

                    xTimer?.Start();

                    // Folders are copied first and loose files after them; FileCopied is raised
                    // only for the loose files.
                    foreach (var sDir in lsDirectories)
                    {
                        CurrentSourcePathChanged(this, sDir);
                        CopyRecursivly(sDir, sDestinationFolder);
                    }

                    foreach (var sFile in lsFiles)
                    {
                        CurrentSourcePathChanged(this, sFile);
                        // Each loose file lands directly in the destination folder under its own
                        // name, whatever folder it came from.
                        CopyFile(sFile, sDestinationFolder + Path.GetFileName(sFile));
                        FileCopied(this);
                    }

                    xTimer?.Stop();

                    // Flushes the bytes counted after the last timer tick, or since the last
                    // 1000-chunk report, so that Progress reaches its final total.
                    UpdateProgress();

                    State = ETaskState.Finished;

                    TaskFinished(this, EventArgs.Empty);
                }
                catch (Exception x)
                {
                    Console.Write(x.ToString());
                    ExceptionManager.AddException(x);
                    xTimer?.Stop();
                    State = ETaskState.Idle;
                    TaskFinished(this, EventArgs.Empty);
                }
            });

            return (true, "");
        }
        finally
        {
            // Clears the run flag when no task was created or the task is neither running nor
            // waiting to run; a queued or running task keeps it set.
            if (m_xCopyTask == null ||
                    (m_xCopyTask != null
                        && m_xCopyTask.Status != TaskStatus.Running
                        && m_xCopyTask.Status != TaskStatus.WaitingToRun))
            {
                m_bRun = false;
            }
        }
    }

    /// <summary>
    /// Stops the ongoing copy process and awaitst the termination of the task.
    /// </summary>
    public void Stop()
    {
        if (!CanStop)
            throw new ArgumentException("Stopping is not allowed. The CanStop property was configured to not allow stopping.");

        m_bRun = false;
        // Blocks the caller until the background task sees the cleared flag and returns; Start
        // must have been called first, because m_xCopyTask is null until then.
        m_xCopyTask.Wait();
    }

    /// <summary>
    /// Configures the task with "Name=Value" parameters (CanStop, CanPause, OverrideExisting, ProgressReportRate).
    /// </summary>
    /// <param name="axParameters"></param>
    public void Configure(params object[] axParameters)
    {

        // Entries that are not strings are ignored. Names are matched by prefix and the value is
        // the text after the first '=', so "ProgressReportRate=500" sets a 500 ms interval. A
        // string with no value, such as "CanStop", throws IndexOutOfRangeException, and a text
        // that cannot be parsed throws FormatException.
        foreach (var objParameter in axParameters)
        {
            if (objParameter is string)
            {
                var sParameter = (string)objParameter;

                if (sParameter.StartsWith("CanStop")) CanStop = bool.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                else if (sParameter.StartsWith("CanPause")) CanPause = bool.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                else if (sParameter.StartsWith("OverrideExisting")) OverrideExisting = bool.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
                else if (sParameter.StartsWith("ProgressReportRate")) ReportRate = int.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
            }
        }
    }

    #endregion

    /// <summary>
    /// Recreates the source folder as a subfolder of the destination that carries the source
    /// folder's name. Each immediate subfolder is walked on its own task while the top-level files
    /// are copied on the calling thread, and then all the subfolder tasks are awaited. A failure is
    /// rethrown and logged once by Start's task, which ends Idle like a failed loose file, not
    /// Finished.
    /// </summary>
    private void CopyRecursivly(string sSourcePath, string sDestinationPath)
    {
        try
        {
            // Walks depth first and recurses into subfolders before copying its own files and
            // setting timestamps, so later changes inside the children do not alter the times set
            // on this folder.
            void fSearchFolder(string sDirectoryPath)
            {
                if (!sDirectoryPath.EndsWith(@"\") && !sDirectoryPath.EndsWith("/"))
                    sDirectoryPath += @"\";

                foreach (var sDir in Directory.GetDirectories(sDirectoryPath))
                {
                    if(!m_bRun)
                        break;

                    // Paths that do not already begin with "\\" get the Windows extended-length
                    // prefix "\\?\"; UNC or already prefixed paths keep their form.
                    if (!sDir.StartsWith(@"\\"))
                        fSearchFolder(@"\\?\" + sDir);
                    else
                        fSearchFolder(sDir);
                }

                // Built from the current folder, so each nested folder receives its own source
                // folder's timestamps.
                var xDir = new DirectoryInfo(sDirectoryPath);

                // Removes the root source path to leave the relative part: with root
                // "\\?\C:\Data\" and current "\\?\C:\Data\Sub\Deep\" this yields "Sub\Deep\",
                // which is appended to "\\?\D:\Out\Data\".
                string sNewPath = sDirectoryPath.Replace(sSourcePath, "");

                var asFiles =
                    Directory
                    .GetFiles(sDirectoryPath, "*.*", SearchOption.TopDirectoryOnly);

                // CreateDirectory also creates any missing parents and does nothing when the
                // folder already exists.
                Directory.CreateDirectory(sNewPath = Path.GetFullPath(sDestinationPath + sNewPath));

                foreach (var sSourceFilePath in asFiles)
                {
                    if (!m_bRun)
                        break;

                    string sOriginFilePath = sSourceFilePath;

                    if (!sOriginFilePath.StartsWith("\\\\"))
                        sOriginFilePath = "\\\\?\\" + sOriginFilePath;

                    string sNewFilePath = Path.Combine(sNewPath, Path.GetFileName(sOriginFilePath));

                    if (!sNewFilePath.StartsWith("\\\\"))
                        sNewFilePath = "\\\\?\\" + sNewFilePath;

                    CopyFile(sOriginFilePath, sNewFilePath);
                }

                Directory.SetCreationTime(sNewPath, xDir.CreationTime);
                Directory.SetLastAccessTime(sNewPath, xDir.LastAccessTime);
                Directory.SetLastWriteTime(sNewPath, xDir.LastWriteTime);
            }

            // The closure above captures these parameters, so the tasks started below see the
            // prefixed and extended values set here.
            if (!sDestinationPath.StartsWith(@"\\"))
                sDestinationPath = @"\\?\" + sDestinationPath;

            if (!sDestinationPath.EndsWith(@"\") && !sDestinationPath.EndsWith("/"))
                sDestinationPath = sDestinationPath + @"\";

            // Source "C:\Data" has Name "Data", so destination "D:\Out" becomes
            // "\\?\D:\Out\Data\".
            sDestinationPath = sDestinationPath + new DirectoryInfo(sSourcePath).Name + @"\";

            if (!sSourcePath.StartsWith(@"\\"))
                sSourcePath = @"\\?\" + sSourcePath;

            if (!sSourcePath.EndsWith(@"\") && !sSourcePath.EndsWith("/"))
                sSourcePath = sSourcePath + @"\";

            // One task is started for each immediate subfolder; iIndex gives each lambda its own
            // copy of the loop index.
            string[] asDirectories = Directory.GetDirectories(sSourcePath);
            int iLength = asDirectories.Length;
            Task[] xDirectoryTasks = new Task[iLength];

            for (int i = 0; i < iLength; i++)
            {
                int iIndex = i;

                xDirectoryTasks[iIndex] = Task.Run(() =>
                {
                    try
                    {
                        if (!asDirectories[iIndex].StartsWith(@"\\"))
                            asDirectories[iIndex] = @"\\?\" + asDirectories[iIndex];

                        fSearchFolder(asDirectories[iIndex]);
                    }
                    catch
                    {
                        throw;
                    }
                });
            }

            var xDir = new DirectoryInfo(sSourcePath);

            // Replacing the path inside itself always gives an empty string, so the top-level
            // files go straight into the destination root.
            string sNewPath = sSourcePath.Replace(sSourcePath, "");

            var asFiles =
                Directory
                .GetFiles(sSourcePath, "*.*", SearchOption.TopDirectoryOnly);

            Directory.CreateDirectory(sNewPath = Path.GetFullPath(sDestinationPath + sNewPath));

            foreach (var sSourceFilePath in asFiles)
            {
                if (!m_bRun)
                    break;

                string sOriginFilePath = sSourceFilePath;

                if (!sOriginFilePath.StartsWith("\\\\"))
                    sOriginFilePath = "\\\\?\\" + sOriginFilePath;

                string sNewFilePath = Path.Combine(sNewPath, Path.GetFileName(sOriginFilePath));

                if (!sNewFilePath.StartsWith("\\\\"))
                    sNewFilePath = "\\\\?\\" + sNewFilePath;

                CopyFile(sOriginFilePath, sNewFilePath);
            }

            // Waits for the subfolder tasks before setting the root folder's times, because
            // creating entries inside the root would otherwise alter its last-write time.
            Task.WaitAll(xDirectoryTasks);

            Directory.SetCreationTime(sNewPath, xDir.CreationTime);
            Directory.SetLastAccessTime(sNewPath, xDir.LastAccessTime);
            Directory.SetLastWriteTime(sNewPath, xDir.LastWriteTime);
        }
        catch
        {
            throw;
        }
    }



    private void CopyFile(string sSourcePath, string sDestinationPath)
    {
        try
        {
            // A skipped existing file still counts its full length as read, so Progress can still
            // reach Max.
            if (File.Exists(sDestinationPath) && !OverrideExisting)
            {
                lock (m_xReadLock) m_dGlobalRead += new FileInfo(sSourcePath).Length;

                return;
            }

            using (FileStream xReadStream = new FileStream(sSourcePath, FileMode.Open, FileAccess.Read))
            {
                var lLength = xReadStream.Length; // file size

                byte[] arr;

                // The buffer holds 16384 bytes, or exactly the file length for smaller files; an
                // empty file gets an empty buffer, Read returns 0 and the loop ends after one
                // pass.
                if (lLength >= 16384) arr = new byte[16384];
                else arr = new byte[lLength];

                long lTotalRead = 0;
                int read = -1;
                long lIterationCount = 0;

                using (FileStream xWriteStream = new FileStream(sDestinationPath, FileMode.Create, FileAccess.Write))
                {
                    // read starts at -1 so the loop runs at least once; it ends when Read returns
                    // 0 or when Stop clears m_bRun.
                    while (read != 0 && m_bRun)
                    {
                        lTotalRead += read = xReadStream.Read(arr, 0, arr.Length);
                        xWriteStream.Write(arr, 0, read);

                        lock (m_xReadLock) m_dGlobalRead += read;

                        // Sizes the next buffer to the bytes left: a 40000-byte file reads
                        // 16384, then 16384, then 7232
                        // bytes, and a final zero-length buffer ends the loop.
                        if ((lLength - lTotalRead) >= 16384) arr = new byte[16384];
                        else arr = new byte[lLength - lTotalRead];

                        // With ReportRate at zero, progress is reported on the first chunk and
                        // then every 1000th, which is about every 15.6 MiB of 16384-byte chunks.
                        if(ReportRate == 0 && lIterationCount % 1000 == 0)
                            UpdateProgress();

                        lIterationCount++;
                    }

                    // Flushes what is left for this file, so small files still report progress
                    // when ReportRate is zero.
                    if(ReportRate == 0)
                        UpdateProgress();
                }

                if (!m_bRun && lTotalRead < lLength)
                {
                    File.Delete(sDestinationPath);
                    return;
                }

                //Set file attributes to old file attributes
                var AttributesWrite = ChangeAttributes(File.GetAttributes(sSourcePath));
                // Attributes are applied after the write stream is closed; creation and last-write
                // times are copied, but the last-access time is not.
                File.SetAttributes(sDestinationPath, AttributesWrite);

                //Set file times
                File.SetCreationTime(sDestinationPath, File.GetCreationTime(sSourcePath));
                File.SetLastWriteTime(sDestinationPath, File.GetLastWriteTime(sSourcePath));
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Keeps each defined flag found in the source mask. FileAttributes.None is zero and HasFlag(0)
    /// is true, so it adds nothing, and the result is the source mask limited to defined bits.
    /// </summary>
    private FileAttributes ChangeAttributes(FileAttributes orgAttr)
    {
        FileAttributes newAttr = FileAttributes.None;

        foreach (FileAttributes attr in FileAttributeArray)
        {
            if (orgAttr.HasFlag(attr))
            {
                newAttr |= attr;
            }
        }

        return newAttr;
    }

    /// <summary>
    /// Converts the counted bytes to MiB and adds them to Progress: 5242880 bytes gives 5, Progress
    /// moves from 10 to 15, and the event carries [5, 15]. It is called from the timer thread and
    /// from the copy threads.
    /// </summary>
    private void UpdateProgress()
    {
        decimal dRead;
        lock (m_xReadLock)
        {
            dRead = m_dGlobalRead/1024/1024;
            m_dGlobalRead = 0;
            Progress = Progress + dRead;
        }

        ProgressChanged(this, [(decimal)dRead, Progress]);

    }

    /// <summary>
    /// Raised on a thread-pool thread at each ReportRate interval while the timer runs.
    /// </summary>
    private void Timer_Tick(object? sender, ElapsedEventArgs e)
    {
        UpdateProgress();
    }
}
