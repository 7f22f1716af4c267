/*
 * Compares two folder trees, records each source file or folder that is absent from the target or
 * differs by length or SHA1 hash, and hands those source/target pairs to SimpleCopyTask controls
 * for copying. Compare runs on a worker thread started by the Compare button: it reads the bound
 * settings through the dispatcher, walks the trees recursively and pushes every differing pair
 * into a pending list guarded by a lock. With direct overwrite on, a ten second timer drains that
 * list in batches and starts copy tasks while the walk continues. Otherwise the pairs only
 * accumulate, for display, for saving and for a later Copy click. UNC paths are first
 * authenticated through an in-memory credential cache, the Windows password vault or a credential
 * dialog.
 */
using SyriNex.Core;
using SyriNex.WPF.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Windows.Security.Credentials;
using Ellipse = System.Windows.Shapes.Ellipse;
using Timer = System.Timers.Timer;

namespace SyriNex.WPF;

/// <summary>
/// Interaktionslogik für FolderComparer.xaml
/// </summary>
public partial class FolderComparer : UserControl, INotifyPropertyChanged
{
    #region Events
    public event PropertyChangedEventHandler? PropertyChanged;
    #endregion

    /// <summary>
    /// Backing field; the task column starts collapsed.
    /// </summary>
    private bool _IsExpanded;

    /// <summary>
    /// Setting this always replays the width animation and swaps the icon, even when the value is
    /// unchanged; the task button toggles it.
    /// </summary>
    public bool IsExpanded
    {
        get
        {
            return this._IsExpanded;
        }
        set
        {
            this._IsExpanded = value;
            this.ChangeExpansion(this._IsExpanded);
        }
    }

    /// <summary>
    /// Path bound from the source box. Compare reads it on the UI thread, and Copy uses it as the
    /// prefix it strips from each listed file.
    /// </summary>
    public static DependencyProperty SourcePathProperty = DependencyProperty.Register("SourcePath", typeof(string), typeof(FolderComparer), new PropertyMetadata(""));

    public string SourcePath
    {
        get
        {
            return (string)GetValue(FolderComparer.SourcePathProperty);
        }
        set
        {
            SetValue(FolderComparer.SourcePathProperty, value);
        }
    }

    /// <summary>
    /// Root under which each differing source path is placed again, both during the walk and in
    /// Copy.
    /// </summary>
    public static DependencyProperty TargetPathProperty = DependencyProperty.Register("TargetPath", typeof(string), typeof(FolderComparer), new PropertyMetadata(""));

    public string TargetPath
    {
        get
        {
            return (string)GetValue(FolderComparer.TargetPathProperty);
        }
        set
        {
            SetValue(FolderComparer.TargetPathProperty, value);
        }
    }

    /// <summary>
    /// Source paths of the pairs found by the last compare or read by Import; null until one of
    /// them runs, and the list box shows it.
    /// </summary>
    public static DependencyProperty DifferedFilesProperty = DependencyProperty.Register("DifferedFiles", typeof(string[]), typeof(FolderComparer));

    public string[] DifferedFiles
    {
        get
        {
            return (string[])GetValue(FolderComparer.DifferedFilesProperty);
        }
        set
        {
            SetValue(FolderComparer.DifferedFilesProperty, value);
        }
    }

    /// <summary>
    /// When true, Compare starts the batch copy timer, so copying overlaps the walk instead of
    /// waiting for the Copy button.
    /// </summary>
    public static DependencyProperty DirectOverwriteProperty = DependencyProperty.Register("DirectOverwrite", typeof(bool), typeof(FolderComparer), new PropertyMetadata(false));

    public bool DirectOverwrite
    {
        get
        {
            return (bool)GetValue(FolderComparer.DirectOverwriteProperty);
        }
        set
        {
            SetValue(FolderComparer.DirectOverwriteProperty, value);
        }
    }

    /// <summary>
    /// Chooses a SHA1 comparison of both files instead of a length comparison; hashing reads each
    /// file fully, while lengths come from metadata only.
    /// </summary>
    public static DependencyProperty CheckByHashProperty = DependencyProperty.Register("CheckByHash", typeof(bool), typeof(FolderComparer), new PropertyMetadata(false));

    public bool CheckByHash
    {
        get
        {
            return (bool)GetValue(FolderComparer.CheckByHashProperty);
        }
        set
        {
            SetValue(FolderComparer.CheckByHashProperty, value);
        }
    }

    /// <summary>
    /// Skips files named exactly Thumbs.db (ordinal, case-sensitive comparison); skipped files are
    /// still counted as checked.
    /// </summary>
    public static DependencyProperty IgnoreThumbsDBProperty = DependencyProperty.Register("IgnoreThumbsDB", typeof(bool), typeof(FolderComparer), new PropertyMetadata(false));

    public bool IgnoreThumbsDB
    {
        get
        {
            return (bool)GetValue(FolderComparer.IgnoreThumbsDBProperty);
        }
        set
        {
            SetValue(FolderComparer.IgnoreThumbsDBProperty, value);
        }
    }

    /// <summary>
    /// Plain property with no notification of its own. The walk raises Changed for it every 100
    /// files and once at the end, so the bound text can lag by up to 99 files.
    /// </summary>
    public ulong FilesChecked { get; set; } = 0;

    public string CurrentFile { get; set; } = "";


    #region Network Credentials
    /// <summary>
    /// Windows password vault, searched by host name and by IP, and written when the dialog asks to
    /// save.
    /// </summary>
    PasswordVault _vault = new PasswordVault();
    /// <summary>
    /// Credentials already confirmed in this session, keyed by "\\" plus the host's first resolved
    /// address with port 445 and the Negotiate scheme, so a later call for the same host skips the
    /// vault and the dialog.
    /// </summary>
    CredentialCache _netCache = new CredentialCache();
    #endregion

    /// <summary>
    /// Every differing (source, target) pair of the current run; DifferedFiles is built from it.
    /// </summary>
    private List<(string, string)> _totalMissingFiles = new();
    /// <summary>
    /// Pairs found but not yet taken by the copy timer or by the final merge; the walk writes it
    /// and the timer drains it, both under _missingFilesLock.
    /// </summary>
    private List<(string, string)> _missingFiles = new();
    private object _missingFilesLock = new();

    /// <summary>
    /// Signalled by a timer tick that runs after the walk has set _lastCopy, which tells Compare
    /// that the last batch has been handed off.
    /// </summary>
    ManualResetEvent _lastCopyResetEvent = new(false);

    /// <summary>
    /// Directory for exception logs from the timer, the buttons and the copy notifications; the
    /// constructor creates it if it is absent.
    /// </summary>
    private readonly string _logPath = Path.Combine(Paths.ExecuterPath, "logs");


    public FolderComparer()
    {
        InitializeComponent();

        if (!Directory.Exists(_logPath))
        {
            Directory.CreateDirectory(_logPath);
        }
    }

    /// <summary>
    /// Raises PropertyChanged with the caller's member name unless a name is passed, as the walk
    /// does for FilesChecked and CurrentFile.
    /// </summary>
    private void Changed([CallerMemberName] string member = "")
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member));
    }

    /// <summary>
    /// Runs off the UI thread, because the Compare button calls it inside Task.Run; every UI access
    /// below therefore goes through the Dispatcher.
    /// </summary>
    public void Compare()
    {
        this.FilesChecked = 0;
        this.CurrentFile = "";

        // Reset before a new walk so that a signal left over from a previous run cannot end the
        // final wait early.
        this._lastCopyResetEvent.Reset();
        this._lastCopy = false;

        this._totalMissingFiles.Clear();

        List<string> errors = new();

        lock (this._missingFilesLock)
        {
            // Replaced under the lock it shares with the copy timer's ticks.
            this._missingFiles = [];
        }

        string? orgSourcePath = null;
        string? orgTargetPath = null;
        bool directOverwrite = false;
        bool checkByHash = false;
        bool ignoreThumbsDB = false;

        // Dependency properties can only be read on the UI thread, so the settings are copied into
        // locals once and the walk uses these snapshots.
        this.Dispatcher.Invoke(() =>
        {
            orgSourcePath = this.SourcePath;
            orgTargetPath = this.TargetPath;
            directOverwrite = this.DirectOverwrite;
            checkByHash = this.CheckByHash;
            ignoreThumbsDB = this.IgnoreThumbsDB;
        });

        // The timer is built once and then reused. The direct-overwrite branch below disposes it
        // and sets it to null, so the next direct run builds a new one.
        if (this._copyTimer == null)
        {
            this._copyTimer = new Timer(10000); //every ten seconds

            // Each tick takes the pending pairs under the lock and clears them, so every pair goes
            // to at most one copy task. The lock covers only the snapshot, not the copy itself.
            this._copyTimer.Elapsed += (sender, e) =>
            {
                try
                {
                    (string, string)[] missingFiles;
                    bool lastCopy;

                    lock (this._missingFilesLock)
                    {
                        lastCopy = this._lastCopy;
                        missingFiles = this._missingFiles.ToArray();
                        this._missingFiles.Clear();

                        // The batch also joins the run total, which DifferedFiles is built from.
                        this._totalMissingFiles.AddRange(missingFiles);
                    }

                    // An empty tick after the walk has finished means nothing remains, so it
                    // releases Compare's final wait.
                    if (missingFiles.Length == 0)
                    {
                        if (lastCopy)
                            this._lastCopyResetEvent.Set();

                        return;
                    }

                    // SimpleCopyTask takes the paths as one '|'-joined string each, and the n-th
                    // source pairs with the n-th target. For pairs (C:\s\a, D:\t\a) and (C:\s\b,
                    // D:\t\b) the strings are "C:\s\a|C:\s\b" and "D:\t\a|D:\t\b".
                    string sourcePaths = string.Join('|', missingFiles.Select(path => path.Item1).ToArray());
                    string targetPaths = string.Join('|', missingFiles.Select(path => path.Item2).ToArray());

                    // The copy task is a control, so it is created and added to the task column on
                    // the UI thread; BeginInvoke keeps the tick from waiting on it.
                    this.Dispatcher.BeginInvoke(() =>
                    {
                        SimpleCopyTask task = new(true, true, false, true);
                        this.AddTaskToUI(task);

                        task.Start(sourcePaths, targetPaths);
                    });

                    // If the walk had already ended before this tick drained the list, this batch
                    // is the last one and Compare may continue.
                    if (lastCopy)
                        _lastCopyResetEvent.Set();

                }
                catch (Exception ex)
                {
                    // Exceptions on the timer thread are only written to the log folder.
                    File.WriteAllText(Path.Combine(_logPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}"), ex.ToString());
                }
            };

            _copyTimer.AutoReset = true;
        }

        // Ticks then keep coming until the final wait below stops the timer.
        if (directOverwrite)
        {
            _copyTimer.Start();
        }

        // The dispatcher read above normally fills both paths; this guards the case where it did
        // not.
        if (orgSourcePath == null || orgTargetPath == null)
        {
            CryMessagebox.Create("Can get source or target path from UI");
            return;
        }

        // Both ends may be UNC shares, so each is authenticated before the walk touches it. A
        // failure only shows a message, and the walk still runs.
        this.AuthenticateNetwork(orgSourcePath);
        this.AuthenticateNetwork(orgTargetPath);

        try
        {
            // Blocks this worker thread until the whole tree has been walked; by then every
            // differing pair is either in _missingFiles or already taken by the timer.
            _CompareFolders(orgSourcePath!, orgTargetPath!);
            if (directOverwrite)
            {
                try
                {
                    // From now on, the next tick sets the event, whether it finds the list empty
                    // or dispatches what remained.
                    lock (this._missingFilesLock)
                    {
                        this._lastCopy = true;
                    }

                    // Gives the timer up to 30 seconds, three tick intervals, to signal. On
                    // timeout a message is shown, and the timer is stopped and disposed anyway.
                    if (!_lastCopyResetEvent.WaitOne(30000))
                    {
                        CryMessagebox.Create("Last copy did not return in time");
                    }

                    this._copyTimer.Stop();
                    this._copyTimer.Dispose();
                    this._copyTimer = null;
                }
                catch (Exception ex)
                {
                    File.WriteAllText(Path.Combine(_logPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}"), ex.ToString());
                }
            }
            else
            {
                // Without the timer nothing drained the pending list, so all found pairs move into
                // the total here.
                lock (this._missingFilesLock)
                {
                    this._totalMissingFiles.AddRange(this._missingFiles);
                    this._missingFiles.Clear();
                }
            }

            // The result is published on the UI thread after the walk; the lock keeps the total
            // list from changing while it is turned into source paths.
            this.Dispatcher.BeginInvoke(() =>
            {
                lock (this._missingFilesLock)
                {
                    this.DifferedFiles = this._totalMissingFiles.Select(path => path.Item1).ToArray();
                }

                // In direct mode the final tick should have left the pending list empty; any pair
                // still here was never sent to a copy task.
                if (this._missingFiles.Count > 0)
                {
                    CryMessagebox.Create("Still got files, something went wrong in the copy thread");
                }

                // Writes the new list to a timestamped text file beside the executable, one source
                // path per line, which is the format Import reads back.
                this._SaveMissingFiles();

                CurrentFile = "";

                this.Changed("FilesChecked");
                this.Changed("CurrentFile");
            });
        }
        catch (Exception ex)
        {
            errors.Add(ex.ToString());
        }

        if (errors.Count > 0)
        {
            // Errors gathered from the walk and from the hash tasks go to a timestamped file
            // beside the executable, not to the logs folder.
            File.WriteAllLines(Path.Combine(Paths.ExecuterPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}.txt"), errors);
        }

        // Recursive walk: subfolders first, then the files of the current folder. A source folder
        // with no same-named folder in the target is recorded as one pair and not descended into,
        // so its whole subtree is copied as a folder. An exception inside one call is recorded and
        // ends only that folder's scan, and the caller continues with its next sibling. Names are
        // matched by exact, case-sensitive string equality.
        void _CompareFolders(string sourcePath, string targetPath)
        {
            try
            {
                // Both listings are read once per folder; the lookups below search these arrays
                // rather than the disk.
                string[] sourceFolders = Directory.GetDirectories(sourcePath);
                string[] targetFolders = Directory.GetDirectories(targetPath);

                foreach (var sourceFolder in sourceFolders)
                {
                    string sourceFolderName = new DirectoryInfo(sourceFolder).Name ?? throw new Exception("Cannot compare root path");

                    // For source folder "C:\src\docs" and target "D:\dst", the name is "docs" and
                    // its counterpart is "D:\dst\docs".
                    var newTargetPath = Path.Combine(targetPath, sourceFolderName);

                    if (!targetFolders.Any(targetFolder => new DirectoryInfo(targetFolder).Name == sourceFolderName))
                    {
                        lock (this._missingFilesLock)
                        {
                            this._missingFiles.Add((sourceFolder, newTargetPath));
                        }

                        continue;
                    }

                    _CompareFolders(sourceFolder, newTargetPath);
                }

                string[] sourceFiles = Directory.GetFiles(sourcePath);
                var targetFiles = Directory.GetFiles(targetPath);

                foreach (var sourceFile in sourceFiles)
                {
                    // Checked before the counter moves, so CurrentFile shows the file at counts 0,
                    // 100, 200 and so on.
                    if (this.FilesChecked % 100 == 0)
                    {
                        this.CurrentFile = sourceFile;

                        this.Dispatcher.BeginInvoke(() =>
                        {
                            this.Changed("CurrentFile");
                        });
                    }

                    var sourceFileName = Path.GetFileName(sourceFile);
                    var targetFile = Path.Combine(targetPath, sourceFileName);

                    // Skipped before the existence test, so a missing Thumbs.db is never reported.
                    if (ignoreThumbsDB && sourceFileName == "Thumbs.db")
                    {
                        this.FilesChecked++;
                        continue;
                    }

                    // A file absent from the target listing is recorded without opening either
                    // file.
                    if (!targetFiles.Any(targetFile => Path.GetFileName(targetFile) == sourceFileName))
                    {
                        lock (this._missingFilesLock)
                        {
                            this._missingFiles.Add((sourceFile, targetFile));
                        }

                        this.FilesChecked++;
                        continue;
                    }

                    byte[]? sourceFileHash = null;
                    byte[]? targetFileHash = null;

                    if (checkByHash)
                    {
                        // The source and target hashes are computed on two pool threads in
                        // parallel, and the loop waits for both before comparing.
                        var sourceFileHashTask = Task.Run(() =>
                        {
                            try
                            {
                                sourceFileHash = this._GetFileHash(sourceFile);
                            }
                            catch (Exception ex)
                            {
                                lock (errors)
                                {
                                    errors.Add(ex.ToString());
                                }
                            }
                        });

                        var targetFileHashTask = Task.Run(() =>
                        {
                            try
                            {
                                targetFileHash = this._GetFileHash(targetFile);
                            }
                            catch (Exception ex)
                            {
                                lock (errors)
                                {
                                    errors.Add(ex.ToString());
                                }
                            }
                        });

                        Task.WaitAll(sourceFileHashTask, targetFileHashTask);

                        // A hash that failed to compute counts as a difference, so an unreadable
                        // file is reported rather than treated as equal.
                        if (sourceFileHash == null || targetFileHash == null || !this._CompareHash(sourceFileHash, targetFileHash))
                        {
                            lock (this._missingFilesLock)
                            {
                                this._missingFiles.Add((sourceFile, targetFile));
                            }
                        }
                    }
                    else
                    {
                        // In length-only mode, files are reported only when their sizes differ;
                        // equal-sized files with different contents pass.
                        var sourceLength = new FileInfo(sourceFile).Length;
                        var targetLength = new FileInfo(targetFile).Length;
                        if (sourceLength != targetLength)
                        {
                            lock (this._missingFilesLock)
                            {
                                this._missingFiles.Add((sourceFile, targetFile));
                            }
                        }
                    }

                    this.FilesChecked++;

                    // The count display is refreshed every 100 files; the final value is pushed
                    // when Compare publishes its result.
                    if (this.FilesChecked % 100 == 0)
                    {
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            this.Changed("FilesChecked");
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                errors.Add(ex.ToString());
            }
        }
    }

    /// <summary>
    /// Opens the file read-only and returns its 20-byte SHA1 digest. An open failure propagates to
    /// the calling task, which records it and leaves the hash null.
    /// </summary>
    private byte[] _GetFileHash(string path)
    {
        using FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);

        return System.Security.Cryptography.SHA1.Create().ComputeHash(fs);
    }

    /// <summary>
    /// Compares byte by byte; hashes are equal only when length and every byte match.
    /// </summary>
    private bool _CompareHash(byte[] sourceHash, byte[] targetHash)
    {
        return sourceHash.SequenceEqual(targetHash);
    }

    /// <summary>
    /// Only paths starting with "\\" are handled. For "\\server\share\dir", the part after the
    /// prefix splits into "server", "share" and "dir", and "server" is resolved by DNS; its first
    /// address and the host name go to Authenticate, with the full path as the test path. A
    /// resolution error or a false result shows a message; a null result from a cancelled dialog
    /// shows nothing.
    /// </summary>
    private void AuthenticateNetwork(string path)
    {
        // No authentication when the path is not network path
        if (!path.StartsWith(@"\\")) return;

        string[] spath = path.Substring(@"\\".Length).Split(@"\");

        if (spath.Length == 0)
        {
            CryMessagebox.Create("The path does not seem to be correct, it cannot be accessed.");
            return;
        }

        string domain = spath[0];

        IPAddress[] hostAddresses;

        try
        {
            hostAddresses = Dns.GetHostAddresses(domain);
        }
        catch (SocketException ex)
        {
            CryMessagebox.Create(ex.Message);
            return;
        }

        if (hostAddresses.Length == 0)
        {
            CryMessagebox.Create("The path does not seem to be correct, it cannot be accessed.");
            return;
        }

        try
        {
            // Comparing with false separates false from null, so a cancelled dialog produces no
            // message.
            if (Authenticate(hostAddresses.First(), domain, path) == false)
            {
                CryMessagebox.Create("The credentials are either wrong or the path is incorrect." + Environment.NewLine
                                + "This can also indicate that you do not have permissions to access this path.");
            }
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Returns true when the host is already cached or when new credentials can open sTestPath.
    /// Returns false when the access test or anything else fails, and null when the credential
    /// dialog is cancelled. Credentials are sought in this order: the session cache, the vault
    /// under the host name, the vault under the IP address, then the dialog.
    /// </summary>
    private bool? Authenticate(IPAddress xAddress, string domain, string sTestPath)
    {
        try
        {
            //if already added, return it:
            NetworkCredential? netCred = this._netCache.GetCredential($@"\\{xAddress.ToString()}", 445, "Negotiate");

            if (netCred == null)
            {
                string? saveUserName = null;

                if (!string.IsNullOrWhiteSpace(domain)) //use domain itself
                {
                    netCred = this.TryGetCredentials(domain);
                }

                if (netCred == null) //use ip address
                {
                    netCred = this.TryGetCredentials(xAddress.ToString());
                }

                if (netCred == null) //show credential dialog then
                {
                    bool? result = false;
                    CredentialDialog? dialog = null;

                    // The dialog is modal UI, so it is created and shown on the dispatcher while
                    // this worker thread waits for its result.
                    result = this.Dispatcher.Invoke(() =>
                    {
                        dialog = new CredentialDialog();
                        dialog.Owner = Window.GetWindow(this);

                        // Starts unchecked; a true value after the dialog closes means the user
                        // asked for the entry to be stored in the vault.
                        dialog.SaveCreds = false;

                        return dialog.ShowDialog();
                    });

                    if (dialog == null || !(result ?? false))
                    {
                        return null;
                    }

                    //parse username if required:
                    string[] aUserName = dialog.Creds.Username.Split(@"\");

                    //No domain user
                    if (aUserName.Length == 1)
                    {
                        aUserName = ["", aUserName[0]];
                    }

                    netCred = new NetworkCredential(aUserName[1], dialog.Creds.Password, aUserName[0]);

                    //save the credentials to the windows credentials manager
                    if (dialog.SaveCreds)
                    {
                        // The full name as typed, with any domain prefix, is stored, so the vault
                        // entry splits the same way when it is read back in the else branch.
                        saveUserName = dialog.Creds.Username;
                    }
                }
                else //Credential Manager, already added, parse username if required:
                {
                    // Vault entries hold the name as typed, possibly with a domain prefix, so it
                    // is split the same way as dialog input.
                    var aUserName = netCred.UserName.Split(@"\");

                    //No domain user
                    if (aUserName.Length == 1)
                    {
                        aUserName = ["", aUserName[0]];
                    }

                    netCred = new NetworkCredential(aUserName[1], netCred.Password, aUserName[0]);
                }

                //add Credential to the internal Network Credential chache:
                this._netCache.Add($@"\\{xAddress.ToString()}", 445, "Negotiate", netCred);

                //test access: give the admin a chance to quit the auth prompt
                //             or to try alternative credentials by catching the exception
                try
                {
                    // Lists the test path to check the credentials. Any failure shows the
                    // exception and drops the cache entry just added, so the next call looks up or
                    // prompts again, and then returns false.
                    Directory.GetDirectories(sTestPath);
                }
                catch (Exception ex)
                {
                    CryMessagebox.Create(ex.ToString());
                    this._netCache.Remove($@"\\{xAddress.ToString()}", 445, "Negotiate"); //Wrong credentials get removed!
                    return false;
                }

                if (saveUserName != null)
                {
                    this.SaveUserCreds(domain, saveUserName, netCred.Password);
                }
            } //credential cache not null -> no need to bother with auth, return true;

            return true;
        }
        catch
        {
            // Any other failure, including an exception while saving to the vault, is reported as
            // false.
            return false;
        }
    }

    /// <summary>
    /// Returns the first vault entry stored under the given resource, or null when none is found or
    /// the vault throws. The user name is returned unsplit; callers separate any domain prefix.
    /// </summary>
    private NetworkCredential? TryGetCredentials(string domain)
    {
        try
        {
            IEnumerable<PasswordCredential> creds = this._vault.FindAllByResource(domain);

            if (creds != null && creds.Count() > 0)
            {
                //Just using first one!
                PasswordCredential? passwordCredential;

                if ((passwordCredential = creds.FirstOrDefault()) != null)
                {
                    // Entries from a resource search come without their password; this loads it
                    // before it is read.
                    passwordCredential.RetrievePassword();

                    return new NetworkCredential(passwordCredential.UserName, passwordCredential.Password);
                }
            }

            return null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Stores a vault entry under the host name with the trimmed password. If any entry already
    /// exists for the host, the entry for this user name is removed first. Errors from the lookup,
    /// the removal or the add propagate to the caller.
    /// </summary>
    private bool SaveUserCreds(string domain, string sUserName, string sPW)
    {
        try
        {
            if (HasUserData(domain))
            {
                //try deleting old one, this effectively removes wrongly stored credentials
                this.DeleteCredential(domain, sUserName);
            }

            PasswordCredential credential;

            nint valuePtr = IntPtr.Zero;
            try
            {
                credential = new PasswordCredential(domain, sUserName, sPW.Trim());
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }

            //add new credential
            this._vault.Add(credential);

            return true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Removes the vault entry for exactly this resource and user name; the vault throws when no
    /// entry matches, and that exception propagates.
    /// </summary>
    private void DeleteCredential(string domain, string user)
    {
        try
        {
            PasswordCredential credentialToDelete = this._vault.Retrieve(domain, user);

            this._vault.Remove(credentialToDelete);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// True when TryGetCredentials finds any entry for the resource, whatever its user name.
    /// </summary>
    private bool HasUserData(string domain)
    {
        try
        {
            var tryGetResult = this.TryGetCredentials(domain);
            return tryGetResult != null;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Writes nothing when the list is null or empty, so no empty file is created.
    /// </summary>
    private void _SaveMissingFiles()
    {
        if (this.DifferedFiles != null && this.DifferedFiles.Length != 0)
        {
            File.WriteAllLines(Path.Combine(Paths.ExecuterPath, $"Missing files {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}.txt"), this.DifferedFiles);
        }
    }

    /// <summary>
    /// Animates the task panel between the column's MinWidth and MaxWidth (40 and 300) over 250 ms,
    /// and the Auto column follows the panel's width. Expanding also shows the menu icon and hides
    /// the red dot, since the tasks are now visible. The casts rely on the button's Grid holding
    /// the Image first and the Ellipse second.
    /// </summary>
    private void ChangeExpansion(bool bExpand)
    {
        DoubleAnimation animation;

        if (bExpand)
        {
            animation = new DoubleAnimation(this.MainGridColumnDefinition1.MinWidth, this.MainGridColumnDefinition1.MaxWidth, TimeSpan.FromMilliseconds(250));
            ((Image)((Grid)this.TaskButton.Child).Children[0]).Source = new BitmapImage(new Uri("/SyriNex.WPF;component/Images/Menu_Icon_32_32_32.png", UriKind.Relative));
            ((Ellipse)((Grid)TaskButton.Child).Children[1]).Visibility = Visibility.Hidden;
        }
        else
        {
            animation = new DoubleAnimation(this.MainGridColumnDefinition1.MaxWidth, this.MainGridColumnDefinition1.MinWidth, TimeSpan.FromMilliseconds(250));
            ((Image)((Grid)this.TaskButton.Child).Children[0]).Source = new BitmapImage(new Uri("/SyriNex.WPF;component/Images/DoubleArrowLeft_32_32_32.png", UriKind.Relative));
        }

        this.TaskStackPanel.BeginAnimation(StackPanel.WidthProperty, animation);

    }

    /// <summary>
    /// Set by Compare once the walk ends, and read by timer ticks to decide when to signal the
    /// final wait; reset at the start of each run.
    /// </summary>
    private bool _lastCopy;

    /// <summary>
    /// Appends a copy task control to the task column; while the column is collapsed, the red dot
    /// is shown to flag a task not yet seen.
    /// </summary>
    private void AddTaskToUI(Control xCtrl)
    {
        this.TaskStackPanel.Children.Add(xCtrl);

        if (!IsExpanded)
        {
            ((Ellipse)((Grid)TaskButton.Child).Children[1]).Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Built on first use by Compare and disposed after a direct-overwrite run.
    /// </summary>
    private Timer? _copyTimer = null;

    #region UI Actions
    /// <summary>
    /// Disables its own button for the run and executes Compare on the thread pool so the window
    /// stays responsive. Exceptions from Compare are logged and shown inside the task, and the
    /// button is enabled again after the run.
    /// </summary>
    private async void CompareCryButton_ButtonClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            ((CryButton)sender).IsEnabled = false;
            var compareTask = Task.Run(() =>
            {
                try
                {
                    this.Compare();

                }
                catch (Exception ex)
                {
                    File.WriteAllText(Path.Combine(_logPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}"), ex.ToString());
                    CryMessagebox.Create(ex.ToString());
                }
            });

            var cancellationTokenSource = new CancellationTokenSource();

            await compareTask.WaitAsync(cancellationTokenSource.Token);

            CryMessagebox.Create("Finished compare");
            ((CryButton)sender).IsEnabled = true;
        }
        catch (Exception ex)
        {
            File.WriteAllText(Path.Combine(_logPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}"), ex.ToString());
            CryMessagebox.Create(ex.ToString());
        }
    }

    /// <summary>
    /// Saves the list currently shown, whether it came from Compare or from Import.
    /// </summary>
    private void SaveCryButton_ButtonClicked(object sender, RoutedEventArgs e)
    {
        this._SaveMissingFiles();
    }

    private void TaskButton_ButtonClicked(object sender, RoutedEventArgs e)
    {
        this.IsExpanded = !this.IsExpanded;
    }

    /// <summary>
    /// Reads one path per line, the format _SaveMissingFiles writes, and replaces DifferedFiles
    /// only if every line names an existing file or folder. File.GetAttributes throws for a missing
    /// path, and the inner catch turns that into a single rejection message for the whole file.
    /// </summary>
    private void ImportCryButton_ButtonClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.Multiselect = false;
            ofd.Filter = "Text|*.txt";

            if (ofd.ShowDialog() != true)
            {
                return;
            }

            var files = File.ReadAllLines(ofd.FileName);

            try
            {
                foreach (var file in files)
                {
                    var attr = File.GetAttributes(file);

                    if (attr.HasFlag(System.IO.FileAttributes.Directory))
                    {
                        if (!Directory.Exists(file))
                        {
                            CryMessagebox.Create($"{file} does not exist or is not a valid path.");
                        }
                    }
                    else
                    {
                        if (!File.Exists(file))
                        {
                            CryMessagebox.Create($"{file} does not exist or is not a valid path.");
                        }
                    }
                }
            }
            catch
            {
                CryMessagebox.Create("One or more of the paths in the file are not valid or do not exist. Please check the file and try again.");
                return;
            }

            this.DifferedFiles = files;
        }
        catch (Exception ex)
        {
            CryMessagebox.Create(ex.ToString());
        }
    }

    /// <summary>
    /// Rebuilds target paths from the listed source paths and starts a single copy task for all of
    /// them. Each listed path must begin with SourcePath: for source "C:\src", entry
    /// "C:\src\a\b.txt" and target "D:\dst", the root becomes "C:\src\", the remainder "a\b.txt"
    /// and the target "D:\dst\a\b.txt".
    /// </summary>
    private void CopyCryButton_ButtonClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            string sourcePath_Split = this.SourcePath;
            // The trailing backslash makes the prefix length cover the separator, so the remainder
            // is relative and Path.Combine does not treat it as rooted.
            if (!sourcePath_Split.EndsWith("\\"))
            {
                sourcePath_Split += "\\";
            }

            string targetPath_Split = this.TargetPath;
            if (!targetPath_Split.EndsWith("\\"))
            {
                targetPath_Split += "\\";
            }

            string[] differedFiles = this.DifferedFiles;

            if (string.IsNullOrWhiteSpace(this.TargetPath))
            {
                CryMessagebox.Create("Target path needs to be set for the copy. The target path functions as the root for the file copy");
                return;
            }

            if (differedFiles == null || differedFiles.Length == 0)
            {
                CryMessagebox.Create("No files to copy loaded. Use either the Import feature or check for diffs with the compare feature.");
                return;
            }

            List<string> targetUlFiles = new();

            foreach (var file in differedFiles)
            {
                //Get only the path from the root path on
                var fileCopy = file.Substring(sourcePath_Split.Length);

                targetUlFiles.Add(Path.Combine(targetPath_Split, fileCopy));
            }

            // Authenticated with the trailing backslash added; for UNC paths only the host part is
            // used for the lookup, and the full path is listed as the access test.
            this.AuthenticateNetwork(sourcePath_Split);
            this.AuthenticateNetwork(targetPath_Split);

            var sourcePaths = string.Join('|', differedFiles);
            var targetPaths = string.Join('|', targetUlFiles);

            SimpleCopyTask task = new(true, true, false, true);

            // Unlike the timer's tasks, this one reports its start and finish through
            // notifications.
            task.CopyTaskBegins += CopyTask_CopyTaskBegins;
            task.CopyTaskFinished += CopyTask_CopyTaskFinished;

            this.AddTaskToUI(task);

            task.Start(sourcePaths, targetPaths);
        }
        catch (Exception ex)
        {
            File.WriteAllText(Path.Combine(_logPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}"), ex.ToString());
            CryMessagebox.Create(ex.ToString());
        }
    }

    private void CopyTask_CopyTaskBegins(object? sender, EventArgs e)
    {
        try
        {
            this.Notifiy.ShowNotification("Started copy", null);
        }
        catch (Exception ex)
        {
            File.WriteAllText(Path.Combine(_logPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}"), ex.ToString());
            CryMessagebox.Create(ex.ToString());
        }
    }

    /// <summary>
    /// Detaches both handlers from the finished task, so each task raises its notifications to this
    /// control only once.
    /// </summary>
    private void CopyTask_CopyTaskFinished(object? sender, EventArgs e)
    {
        try
        {
            this.Notifiy.ShowNotification("Finished copy", null);
            if (sender != null)
            {
                if (sender is IUICopyTask task)
                {
                    //remove the event registration from the ui copy task object
                    task.CopyTaskBegins -= CopyTask_CopyTaskBegins;
                    task.CopyTaskFinished -= CopyTask_CopyTaskFinished;
                }
            }
        }
        catch (Exception ex)
        {
            File.WriteAllText(Path.Combine(_logPath, $"Errors {DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss")}"), ex.ToString());
            CryMessagebox.Create(ex.ToString());
        }
    }
    #endregion
}
