/*
 * Copies files and whole folder trees in the background, feeding byte counts into a running
 * progress total that a timer reports on a fixed interval. Start and StartRetry check their
 * arguments on the caller's thread and then run the copy on one Task. For each directory,
 * CopyRecursivly starts one Task per immediate subfolder. Each file goes through CopyFile, where
 * one reader thread and one writer thread pass chunks to each other, hash the data, and record any
 * failure in the shared failed list. The shared m_bRun flag is checked in every loop, and Stop
 * clears it to end the work. RetryFailedFiles feeds that failed list back into StartRetry.
 */
using System.IO;
using System.Security.Cryptography;
using System.Timers;
using Timer = System.Timers.Timer;

namespace SyriNex.Core.Tasks
{
	/// <summary>
	/// Only stopping is supported: the constructor sets CanPause to false and Pause and Resume are
	/// not overridden.
	/// </summary>
	public class AsynchronousCopyTask : CopyTask
	{
		/// <summary>
		/// Every defined FileAttributes value, read once, so ChangeAttributes can test each flag
		/// without asking the enum again.
		/// </summary>
		private static readonly Array FileAttributeArray = Enum.GetValues(typeof(FileAttributes));
		private Task m_xCopyTask;
		/// <summary>
		/// Bytes written since the last progress report. Writer threads and the skip path in
		/// CopyFile add to it, and UpdateProgress converts it to MiB and resets it.
		/// </summary>
		private decimal m_dGlobalWrite;
		private readonly object m_xGlobalWriteLock = new object();
		/// <summary>
		/// Run flag checked by every copy loop. Stop sets it to false, and loops then break early,
		/// and partial destination files are deleted.
		/// </summary>
		private bool m_bRun;
		private Timer xTimer;
		/// <summary>
		/// Turns the MD5 check in CopyFile on or off. Nothing in this class changes it from true.
		/// </summary>
		private bool _readbackHash = true;

		/// <summary>
		/// Each event starts with an empty handler, so raising it never needs a null check.
		/// </summary>
		public override event EventHandler TaskBegins = (e, h) => { };
		public override event EventHandler TaskFinished = (e, h) => { };
		public override event EventHandler<object[]> ProgressChanged = (e, h) => { };
		public override event EventHandler<string> CurrentSourcePathChanged = (e, h) => { };
		public override event EventHandler<string> CurrentFile = (e, h) => { };
		public override event EventHandler<string> CopyLog = (e, h) => { };

		/// <summary>
		/// Defaults: progress is reported every 1000 ms, stopping is allowed, and existing
		/// destination files are skipped rather than overwritten.
		/// </summary>
		public AsynchronousCopyTask() : base()
		{
			this.ReportRate = 1000;
			this.CanStop = true;
			this.CanPause = false;
			this.OverrideExisting = false;
		}

		/// <summary>
		/// Expects the sources as one '|' separated string, then a destination folder, then an
		/// optional bool that creates the folder when it is missing. For example ("C:\a|C:\b.txt",
		/// "D:\dst", true). It returns (true, "") as soon as the work is queued, and later failures
		/// only reach the log and the failed list.
		/// </summary>
		public override (bool Successful, string Error) Start(params object[] axParameters)
		{
			try
			{
				if (m_xCopyTask != null && m_xCopyTask.Status == TaskStatus.Running)
					return (false, "The task is already running.");

				// Set before the task exists, so the copy loops see true from their first check.
				m_bRun = true;

				// check all the parameters
				if (axParameters.Length < 2)
					throw new ArgumentOutOfRangeException("There needs to be at least 1 origin file and a destination folder.");

				// The source list and the destination folder must be non-blank strings.
				if (axParameters.Take(2).Any(s => !(s is string) || string.IsNullOrWhiteSpace(((string)s))))
					throw new ArgumentNullException("One of the given paths is null or empty.");

				// split the source paths, so that multiple files can be copied at once
				string[] asSourcePaths = ((string)axParameters[0]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				// Set destination folder
				string sDestinationFolder = (string)axParameters[1];
				// set createDestinationIfNotExists default value
				bool bCreateDestinationIfNotExists = false;
				// The third parameter is only used when it is really a bool. Otherwise the
				// destination must already exist.
				if (axParameters.Length > 2 && axParameters[2] is bool)
				{
					// Set if the destination should be created if it doesnt exist
					bCreateDestinationIfNotExists = ((bool)axParameters[2]);
				}

				if (asSourcePaths.Length == 0)
					throw new ArgumentOutOfRangeException("At least one source file needs to be provided.");

				if (string.IsNullOrWhiteSpace(sDestinationFolder))
					throw new ArgumentNullException("A destination folder needs to be provided.");

				// A new run starts with an empty failed list, so RetryFailedFiles only covers this
				// run.
				m_lsFailedFiles.Clear();

				// make sure that the destination folder ends with a directory separator
				if (!sDestinationFolder.EndsWith("\\") && !sDestinationFolder.EndsWith("/"))
					sDestinationFolder += "\\";

				// make sure to use the correct copy operations if it's a unc path
				if (sDestinationFolder.StartsWith("\\\\") && !sDestinationFolder.StartsWith("\\\\?\\"))
				{
					// A path starting with \\ but not with the \\?\ long-path prefix is a UNC
					// share.
					this.IsNetworkDestination = true;
				}

				// prepare data
				List<string> lsDirectories = new List<string>();
				List<string> lsFiles = new List<string>();

				// The buffer size comes only from the first source. A UNC source gets a fixed 4
				// MiB.
				if (asSourcePaths[0].StartsWith("\\\\") && !asSourcePaths[0].StartsWith("\\\\?\\"))
				{
					this.IsNetworkSource = true;
					this.WRSpeed = 4096 * 1024;
				}
				else
				{
					// calculate WRSpeed
					GetDiskFreeSpace(Path.GetPathRoot(asSourcePaths[0]), out ulong uiSectorsPerCluster, out ulong uiBytesPerSector, out _, out _);

					// Cluster size times 256. For example, 8 sectors per cluster × 512 bytes is
					// 4096 bytes, and × 256 gives a 1 MiB buffer.
					this.WRSpeed = (int)(uiSectorsPerCluster * uiBytesPerSector) * 256;
				}

				// analyse the given sources if they are directories or files
				foreach (string sSource in asSourcePaths)
				{
					try
					{
						// Sorts each source into folders and files. A missing path turns into
						// ArgumentException before any copying starts.
						FileAttributes attributes = File.GetAttributes(sSource);
						bool isDirectory = attributes.HasFlag(FileAttributes.Directory);

						if (isDirectory)
							lsDirectories.Add(sSource);
						else
							lsFiles.Add(sSource);
						continue;
					}
					catch (FileNotFoundException xException)
					{
						throw new ArgumentException("The given path '" + sSource + "' is not valid");
					}
				}

				// create destination if necessary
				if (bCreateDestinationIfNotExists && !Directory.Exists(sDestinationFolder))
					Directory.CreateDirectory(sDestinationFolder);

				// start the timer
				xTimer = new System.Timers.Timer(this.ReportRate.GetValueOrDefault(1000));
				// Timer_Tick runs on a timer thread, apart from the copy work, every ReportRate
				// ms.
				xTimer.Elapsed += Timer_Tick;


				// start the actual copy task
				m_xCopyTask = Task.Run(() =>
				{
					try
					{
						// Progress counts MiB copied in this run, starting again from zero.
						this.Progress = 0;
						TaskBegins(this, EventArgs.Empty);
						xTimer.Start();

						// iterate over every entry in the given 
						foreach (string sDirectory in lsDirectories)
						{
							// Folders are copied before single files. Each folder is copied into a
							// subfolder of the destination that has the same name.
							CurrentSourcePathChanged(this, sDirectory);
							this.CopyRecursivly(sDirectory, sDestinationFolder);
						}

						foreach (string sFile in lsFiles)
						{
							CurrentSourcePathChanged(this, sFile);
							// A single file goes straight into the destination folder and keeps
							// its name.
							this.CopyFile(sFile, sDestinationFolder + Path.GetFileName(sFile));
						}

						// Stopping the timer and then calling UpdateProgress once more adds the
						// bytes of the last interval before TaskFinished is raised.
						if (xTimer != null) xTimer.Stop();
						this.UpdateProgress();
						TaskFinished(this, EventArgs.Empty);
					}
					catch (Exception exception)
					{
						// Any exception that escapes here is logged and ends the run without
						// raising TaskFinished.
						Console.Write(exception.ToString());
						LibTools.ExceptionManager.AddException(exception);
						_CopyLog($"Failed copy task for '{string.Join(";", asSourcePaths)}' to '{sDestinationFolder}'");
					}
				});

				// return the default valid result.
				return (true, "");
			}
			finally
			{
				// Clears the run flag only when an existing task has already finished. A task that
				// is queued or running keeps it true.
				if (m_xCopyTask != null && m_xCopyTask.Status != TaskStatus.Running && m_xCopyTask.Status != TaskStatus.WaitingToRun)
				{
					m_bRun = false;
				}
			}
		}

		/// <summary>
		/// Like Start, but source and destination are parallel '|' separated lists of full file
		/// paths, paired by index, with no folder handling.
		/// </summary>
		private (bool Successful, string Error) StartRetry(params object[] axParameters)
		{
			try
			{
				if (m_xCopyTask != null && m_xCopyTask.Status == TaskStatus.Running)
					return (false, "The task is already running.");

				m_bRun = true;

				// check all the parameters
				if (axParameters.Count() < 2)
					throw new ArgumentOutOfRangeException("There needs to be at least 1 origin file and a destination folder.");

				if (axParameters.Any(s => !(s is string) || string.IsNullOrWhiteSpace(((string)s))))
					throw new ArgumentNullException("One of the given paths is null or empty.");

				// split the source paths, so that multiple files can be copied at once
				string[] asSourcePaths = ((string)axParameters[0]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				// split the destination paths, s othat multiple files can be copied at once
				string[] asDestinationPaths = ((string)axParameters[1]).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

				if (asSourcePaths.Length == 0)
					throw new ArgumentOutOfRangeException("At least one source file needs to be provided.");

				if (asDestinationPaths.Length == 0)
					throw new ArgumentNullException("At least one destination path needs to be provided.");

				// The retry strings were already built from this list before it is cleared, so
				// files that fail again are collected fresh.
				m_lsFailedFiles.Clear();

				if (asSourcePaths[0].StartsWith("\\\\") && !asSourcePaths[0].StartsWith("\\\\?\\"))
				{
					this.IsNetworkSource = true;
					this.WRSpeed = 4096 * 1024;
				}
				else
				{
					// calculate WRSpeed
					GetDiskFreeSpace(Path.GetPathRoot(asSourcePaths[0]), out ulong uiSectorsPerCluster, out ulong uiBytesPerSector, out _, out _);

					this.WRSpeed = (int)(uiSectorsPerCluster * uiBytesPerSector) * 256;
				}

				// start the timer
				xTimer = new System.Timers.Timer(this.ReportRate.GetValueOrDefault(1000));
				xTimer.Elapsed += Timer_Tick;

				// start the actual copy task
				m_xCopyTask = Task.Run(() =>
				{
					try
					{
						this.Progress = 0;
						TaskBegins(this, EventArgs.Empty);
						xTimer.Start();

						// iterate over every entry in the given 
						for (int i = 0, j = asSourcePaths.Length; i < j; i++)
						{
							CurrentSourcePathChanged(this, asSourcePaths[i]);
							// The i-th destination is an exact file path, not a folder.
							this.CopyFile(asSourcePaths[i], asDestinationPaths[i]);
						}

						if (xTimer != null) xTimer.Stop();
						this.UpdateProgress();
						TaskFinished(this, EventArgs.Empty);
					}
					catch (Exception exception)
					{
						Console.Write(exception.ToString());
						LibTools.ExceptionManager.AddException(exception);
						_CopyLog($"Failed copy task for '{string.Join(";", asSourcePaths)}' to '{string.Join(";", asDestinationPaths)}'");
					}
				});

				// return the default valid result.
				return (true, "");
			}
			finally
			{
				// Unlike Start, this also clears the flag when no task was ever created.
				if (m_xCopyTask == null || (m_xCopyTask != null && m_xCopyTask.Status != TaskStatus.Running && m_xCopyTask.Status != TaskStatus.WaitingToRun))
				{
					this.m_bRun = false;
				}
			}
		}

		public override void Stop()
		{
			if (!CanStop)
				throw new ArgumentException("Stopping is not allowed. The CanStop property was configured to not allow stopping.");

			// Loops stop at their next check of the flag. Wait then blocks the caller until the
			// copy task has ended.
			m_bRun = false;
			m_xCopyTask?.Wait();
		}

		public override (bool Successful, string Error) RetryFailedFiles()
		{
			if (m_lsFailedFiles.Count == 0)
				return (true, "No files for retry");

			// get all old sources and destinations
			string sFailedSources = this.m_lsFailedFiles[0].Item1;
			// Joins the failed pairs into two parallel strings. For example [(a,x),(b,y)] becomes
			// "a|b" and "x|y", which StartRetry splits back by index.
			string sFailedDestinations = this.m_lsFailedFiles[0].Item2;
			for (int i = this.m_lsFailedFiles.Count, j = 1; j < i; j++)
			{
				sFailedSources += "|" + this.m_lsFailedFiles[j].Item1;
				sFailedDestinations += "|" + this.m_lsFailedFiles[j].Item2;
			}

			return this.StartRetry(sFailedSources, sFailedDestinations);
		}

		public override bool HasFailedFiles()
		{
			return m_lsFailedFiles.Count > 0;
		}

		/// <summary>
		/// Returns the live list itself, so later copies keep changing what the caller holds.
		/// </summary>
		public override ConcurrentList<(string, string)> GetFailedFiles()
		{
			return m_lsFailedFiles;
		}

		/// <summary>
		/// Reads "Name=value" strings, for example "ProgressReportRate=500". Names are matched by
		/// prefix and anything that is not a string is ignored. A value that does not parse throws.
		/// ReportRate only takes effect on the next Start, when the timer is created.
		/// </summary>
		public override void Configure(params object[] axParameters)
		{
			foreach (object oParameter in axParameters)
			{
				if (oParameter is string)
				{
					string sParameter = ((string)oParameter);
					if (sParameter.StartsWith("CanStop"))
					{
						// Splits at the first '=' only, so the value is everything after it.
						this.CanStop = bool.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
					}
					else if (sParameter.StartsWith("CanPause"))
					{
						this.CanPause = bool.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
					}
					else if (sParameter.StartsWith("OverrideExisting"))
					{
						this.OverrideExisting = bool.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
					}
					else if (sParameter.StartsWith("ProgressReportRate"))
					{
						this.ReportRate = int.Parse(sParameter.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)[1]);
					}
				}
			}
		}


		/// <summary>
		/// Copies sSourcePath into sDestinationPath plus the source folder's name. For example,
		/// C:\a\photos with D:\dst\ becomes \\?\D:\dst\photos\. Paths get the \\?\ long-path prefix
		/// unless they already start with \\.
		/// </summary>
		private void CopyRecursivly(string sSourcePath, string sDestinationPath)
		{
			try
			{
				// add backslashes, to ensure that it it a directory
				if (!sDestinationPath.StartsWith("\\\\"))
					sDestinationPath = "\\\\?\\" + sDestinationPath;

				if (!sDestinationPath.EndsWith("\\") && !sDestinationPath.EndsWith("/"))
					sDestinationPath = sDestinationPath + "\\";
				// Appending the source folder's name makes the copy a child of the destination,
				// not a merge into it.
				sDestinationPath += new DirectoryInfo(sSourcePath).Name + "\\";

				// add prefix if not available
				if (!sSourcePath.StartsWith("\\\\"))
					sSourcePath = "\\\\?\\" + sSourcePath;
				
				// add backslashes
				if (!sSourcePath.EndsWith("\\") && !sSourcePath.EndsWith("/"))
					sSourcePath = sSourcePath + "\\";

				// open dirs in child threads
				string[] asDirectories = Directory.GetDirectories(sSourcePath);
				// One Task per immediate subfolder. Files at the top level are copied on the
				// calling thread while those tasks run.
				int iDirectoriesCount = asDirectories.Length;
				Task[] aoDirectoryTasks = new Task[iDirectoriesCount];

				// Copies one subfolder tree depth-first. Any exception is logged here and kept
				// from reaching Task.WaitAll.
				void startReadTask(int i)
				{
					try
					{
						// add prefix if not available
						if (!asDirectories[i].StartsWith("\\\\"))
						{
							// The source path gets the same prefix as sSourcePath, so the Replace
							// further down can strip it.
							asDirectories[i] = "\\\\?\\" + asDirectories[i];
						}

						// task local execution method
						void recurCopyDir(string sDirectoryPath)
						{
							// Child folders are handled before this folder's files and timestamps,
							// so the timestamps set last are not changed again by later writes
							// inside the folder.
							try
							{
								if (!sDirectoryPath.EndsWith("\\") && !sDirectoryPath.EndsWith("/"))
									sDirectoryPath += "\\";

								// go through every directory in the current directory recursively
								foreach (string sDirectory in Directory.GetDirectories(sDirectoryPath))
								{
									// A stop leaves the remaining child folders uncopied.
									if (!m_bRun)
										break;
									if (!sDirectory.StartsWith("\\\\"))
										recurCopyDir("\\\\?\\" + sDirectory);
									else
										recurCopyDir(sDirectory);
								}

								// get the directory of the current level, get its date timestamps and copy all files and sub folders
								DirectoryInfo directoryInfo = new DirectoryInfo(sDirectoryPath);

								// Removes the source root to get the relative part. For example,
								// \\?\C:\a\photos\2020\jan\ becomes 2020\jan\ and is then placed
								// under the destination.
								string sRecDestinationPath = sDirectoryPath.Replace(sSourcePath, "");

								// go through every file and copy it
								string[] asFiles = Directory.GetFiles(sDirectoryPath, "*.*", SearchOption.TopDirectoryOnly);

								// CreateDirectory also creates any missing parent folders and does
								// nothing if the folder already exists.
								Directory.CreateDirectory(sRecDestinationPath = Path.GetFullPath(sDestinationPath + sRecDestinationPath));

								foreach (string sFile in asFiles)
								{
									if (!m_bRun) break;

									string sOrgFilePath = sFile;
									if (!sOrgFilePath.StartsWith("\\\\"))
										sOrgFilePath = "\\\\?\\" + sOrgFilePath;
									string sDestFilePath = Path.Combine(sRecDestinationPath, Path.GetFileName(sOrgFilePath));
									if (!sDestFilePath.StartsWith("\\\\"))
										sDestFilePath = "\\\\?\\" + sDestFilePath;

									CopyFile(sOrgFilePath, sDestFilePath);
								}

								// The folder's timestamps are copied after its files, because
								// adding files changes the last write time.
								Directory.SetCreationTime(sRecDestinationPath, directoryInfo.CreationTime);
								Directory.SetLastAccessTime(sRecDestinationPath, directoryInfo.LastAccessTime);
								Directory.SetLastWriteTime(sRecDestinationPath, directoryInfo.LastWriteTime);
							}
							catch (Exception exception)
							{
								LibTools.ExceptionManager.AddException(exception);
								_CopyLog($"Failed to copy directory '{sDirectoryPath}'");
								// Not rethrown: the parent goes on with the sibling folders and
								// its own files.
							}
						}

						// The index is already prefixed, so the recursion starts from a long path.
						recurCopyDir(asDirectories[i]);
					}
					catch (Exception exception)
					{
						Console.Write(exception.ToString());
						LibTools.ExceptionManager.AddException(exception);
						_CopyLog($"Failed recursive copy of '{sSourcePath}' to '{sDestinationPath}'");
					}
				}

				// run every function to its task
				for (int iDirectory = 0; iDirectory < iDirectoriesCount; iDirectory++)
				{
					int iIndex = iDirectory;
					// Copying the loop index into iIndex gives each task its own value instead of
					// the shared loop variable.
					aoDirectoryTasks[iIndex] = Task.Run(() => startReadTask(iIndex));
				}

				// copy the local files aswell, since the Task wont do teh last level
				DirectoryInfo xSourceInfo = new DirectoryInfo(sSourcePath);

				// Replacing a string with itself gives an empty string, so top-level files go
				// directly into the destination folder.
				string sDestinationFolder = sSourcePath.Replace(sSourcePath, "");

				// go through every file and copy it
				string[] asFiles = Directory.GetFiles(sSourcePath, "*.*", SearchOption.TopDirectoryOnly);

				Directory.CreateDirectory(sDestinationFolder = Path.GetFullPath(sDestinationPath + sDestinationFolder));

				foreach (string sFile in asFiles)
				{
					if (!m_bRun) break;

					string sOrgFilePath = sFile;
					if (!sOrgFilePath.StartsWith("\\\\"))
						sOrgFilePath = "\\\\?\\" + sOrgFilePath;
					string sDestFilePath = Path.Combine(sDestinationFolder, Path.GetFileName(sOrgFilePath));
					if (!sDestFilePath.StartsWith("\\\\"))
						sDestFilePath = "\\\\?\\" + sDestFilePath;

					this.CopyFile(sOrgFilePath, sDestFilePath);
				}

				// wait for all tasks to be completed.
				Task.WaitAll(aoDirectoryTasks);

				// Set only after all subfolder tasks are done, so later writes inside the folder
				// do not change these timestamps.
				Directory.SetCreationTime(sDestinationFolder, xSourceInfo.CreationTime);
				Directory.SetLastAccessTime(sDestinationFolder, xSourceInfo.LastAccessTime);
				Directory.SetLastWriteTime(sDestinationFolder, xSourceInfo.LastWriteTime);
			}
			catch (Exception exception)
			{
				Console.Write(exception.ToString());
				LibTools.ExceptionManager.AddException(exception);
				_CopyLog($"Failed copy task '{sSourcePath}' to '{sDestinationPath}'");
			}
		}

		/// <summary>
		/// Copies one file by pairing a reader thread and a writer thread. It then copies
		/// attributes and times and, if enabled, compares the MD5 of the source stream with a
		/// read-back of the destination. Every failure adds (source, destination) to the failed
		/// list and does not throw.
		/// </summary>
		private void CopyFile(string sSourcePath, string sDestinationPath)
		{
			// Files named Thumbs.db are never copied.
			if (Path.GetFileName(sSourcePath) == "Thumbs.db")
				return;

			FileStream destinationFileStream = null;
			FileStream sourceFileStream = null;
			try
			{
				// A file that is skipped still counts its size toward progress, so totals match a
				// full copy.
				if (File.Exists(sDestinationPath) && !this.OverrideExisting)
				{
					lock (m_xGlobalWriteLock) { m_dGlobalWrite += new FileInfo(sSourcePath).Length; }
					return;
				}

				// Raised only for files that are really copied, after the skip check.
				CurrentFile(this, sSourcePath);

				// open the file stream for reading
				sourceFileStream = new FileStream(sSourcePath, new FileStreamOptions()
				{
					Access = FileAccess.Read,
					Mode = FileMode.Open,
					Options = FileOptions.SequentialScan,
					BufferSize = this.WRSpeed
				});

				// THIS LINE WAS NECESSARY, EVEN IF IT MAKES NO SENSE
				long lSourceLength = sourceFileStream.Length;

				// open the file stream for writing
				destinationFileStream = new FileStream(sDestinationPath, new FileStreamOptions()
				{
					Access = FileAccess.ReadWrite,
					Mode = FileMode.Create,
					Options = FileOptions.SequentialScan,
					BufferSize = this.WRSpeed
				});


				// local read / write buffer
				byte[] acBuffer = new byte[] { };

				// Writing exceptions etc
				Exception writeException = null;
				// The thread bodies cannot throw to this method, so they store their exception
				// here for a check after Join.
				Exception readException = null;

				// used to handle shared access between the threads to acBuffer
				AutoResetEvent xWriteLockEvent = new AutoResetEvent(false);
				// The write event means "acBuffer holds a new chunk". The read event means "the
				// writer has copied it, so acBuffer may be replaced".
				AutoResetEvent xReadLockEvent = new AutoResetEvent(false);

				// hash values
				byte[] md5OrgFileHash = new byte[] { };

				// source thread runnable
				Thread thSourceRead = new Thread(() =>
				{
					try
					{
						// The source hash is built from the same chunks as they are read, so the
						// source is read only once.
						using (MD5 oMD5 = _readbackHash ? MD5.Create() : MD5.Create())
						{
							long lRead = 0;
							int iReadLength = -1;

							// set the initial source buffer read array size (WRSpeed or if the length is too short lSourceLength
							if (lSourceLength >= this.WRSpeed)
								acBuffer = new byte[this.WRSpeed];
							else
								acBuffer = new byte[lSourceLength];

							// Chunks are at most WRSpeed bytes. For example, a 2.5 MiB file with a
							// 1 MiB buffer is read as 1, 1 and 0.5 MiB. A file of zero bytes never
							// enters the loop.
							while (lRead != lSourceLength && m_bRun)
							{
								// read into the acBuffer
								iReadLength = sourceFileStream.ReadAtLeast(acBuffer, acBuffer.Length);
								// The buffer is sized to the exact remaining byte count, so each
								// Read is expected to fill it. The writer copies the whole buffer
								// length.
								lRead += iReadLength;

								if (_readbackHash)
									oMD5.TransformBlock(inputBuffer: acBuffer, inputOffset: 0, inputCount: iReadLength, outputBuffer: acBuffer, outputOffset: 0);

								// set read accecibility, to save data from being overwritten by reading
								xWriteLockEvent.Set();
								// After the last chunk there is nothing to wait for, so the reader
								// exits without waiting for the read event.
								if (lRead == lSourceLength)
									break;

								// wait for being able to read again, until the run stops or the writer fails
								if (!WaitForSignal(xReadLockEvent, 5000, () => !m_bRun || writeException != null)) { break; }

								// readjust read buffer if the data is too little
								if ((lSourceLength - lRead) >= this.WRSpeed)
									acBuffer = new byte[this.WRSpeed];
								else
									acBuffer = new byte[lSourceLength - lRead];
							}

							// After a stop no hash is finished, and md5OrgFileHash stays empty.
							if (m_bRun && _readbackHash)
							{
								oMD5.TransformFinalBlock(new Byte[0], 0, 0);

								// The source hash is read by the main thread only after Join.
								md5OrgFileHash = oMD5.Hash ?? [];
							}
						}
					}
					catch (Exception exception)
					{
						Console.Write(exception.ToString());
						LibTools.ExceptionManager.AddException(exception);
						readException = exception;
					}
				});

				// destination thread runnable
				Thread thDestinationWrite = new Thread(() =>
				{
					try
					{
						// local buffer
						byte[] cBuffer = new byte[] { };
						// Counts bytes written so the loop ends when the destination reaches the
						// source length.
						long lWritePos = 0;

						// write in the destination stream
						while (lWritePos != lSourceLength && m_bRun)
						{
							// wait for being able to write, until the run stops or the reader fails
							if (!WaitForSignal(xWriteLockEvent, 15000, () => !m_bRun || readException != null)) { break; }

							// set local buffer to read buffer, release read buffer so it can load new data
							if (cBuffer.Length != acBuffer.Length)
								cBuffer = new byte[acBuffer.Length];

							// The chunk is copied into cBuffer before xReadLockEvent is set, so
							// the reader can replace acBuffer while this write runs.
							Buffer.BlockCopy(acBuffer, 0, cBuffer, 0, cBuffer.Length);
							xReadLockEvent.Set();

							// write from local buffer
							destinationFileStream.Write(cBuffer, 0, cBuffer.Length);
							lWritePos += cBuffer.Length;
							// Feeds the progress counter chunk by chunk, so the timer shows
							// progress inside large files.
							lock (m_xGlobalWriteLock) { m_dGlobalWrite += cBuffer.Length; }
						}

						// After a stop the partial destination is closed and deleted, and the main
						// thread then sees the closed stream fail and records the file.
						if (!m_bRun)
						{
							destinationFileStream.Close();
							File.Delete(sDestinationPath);
						}
					}
					catch (Exception exception)
					{
						Console.Write(exception.ToString());
						LibTools.ExceptionManager.AddException(exception);
						writeException = exception;
					}
				});

				// Thread names carry the source path, to tell concurrent file copies apart.
				thSourceRead.Name = "File read - " + sSourcePath;
				thDestinationWrite.Name = "File write - " + sSourcePath;
				thSourceRead.Start();
				thDestinationWrite.Start();

				// Both threads must finish before the error fields and the hash can be read.
				thSourceRead.Join();
				thDestinationWrite.Join();

				// A read or write failure skips the attributes and the hash check. The finally
				// block still closes both streams.
				if (writeException != null || readException != null)
				{
					m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
					_CopyLog($"Failed to copy file '{sSourcePath}' to '{sDestinationPath}'");
					return;
				}

				// copy Attributes
				FileAttributes oNewFileAttributes = ChangeAttributes(File.GetAttributes(sSourcePath));
				File.SetAttributes(sDestinationPath, oNewFileAttributes);
				File.SetCreationTime(sDestinationPath, File.GetCreationTime(sSourcePath));
				File.SetLastWriteTime(sDestinationPath, File.GetLastWriteTime(sSourcePath));

				// close the origin file
				sourceFileStream.Close();
				sourceFileStream.Dispose();
				sourceFileStream = null;

				if (_readbackHash)
				{
					// get new destination file hash
					using (MD5 oMD5 = MD5.Create())
					{
						// Rewinds the still-open destination to hash what was actually written.
						destinationFileStream.Position = 0;
						// lSourceLength is reused for the destination length, so a destination of
						// a different size ends the loop at its own length.
						lSourceLength = destinationFileStream.Length;
						long lRead = 0;
						int iReadLength = -1;

						// iterate over whole filestream
						while (lRead != lSourceLength && m_bRun)
						{
							// The first read uses whatever size acBuffer was left at by the last
							// chunk. The buffer is then resized to WRSpeed or to the remaining
							// bytes.
							lRead += iReadLength = destinationFileStream.Read(acBuffer, 0, acBuffer.Length);
							oMD5.TransformBlock(inputBuffer: acBuffer, inputOffset: 0, inputCount: iReadLength, outputBuffer: acBuffer, outputOffset: 0);

							if (lRead == lSourceLength)
								break;

							// readjust read buffer if the data is too little
							if ((lSourceLength - lRead) >= this.WRSpeed)
								acBuffer = new byte[this.WRSpeed];
							else
								acBuffer = new byte[lSourceLength - lRead];
						}

						// A stop during read-back leaves the hash unfinished, and the check below
						// then records the file as failed.
						if (m_bRun)
							oMD5.TransformFinalBlock(new Byte[0], 0, 0);

						// if the hashes doesnt match, then the file wasnt fully copied
						if (!m_bRun || !(oMD5.Hash ?? []).SequenceEqual(md5OrgFileHash))
						{
							// The mismatched destination is kept and only recorded for a retry.
							m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
							_CopyLog($"Failed to copy file, hash is not the same after copy: '{sSourcePath}' to '{sDestinationPath}'");
						}
					}
				}
			}
			catch (Exception exception)
			{
				LibTools.ExceptionManager.AddException(exception);
				m_lsFailedFiles.Add((sSourcePath, sDestinationPath));
				_CopyLog($"Failed to copy file '{sSourcePath}' to '{sDestinationPath}'");
			}
			finally
			{
				// Runs on every path, including early returns, so neither file stays open.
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
		}

		/// <summary>
		/// Returns a value containing each defined attribute flag that orgAttr has set.
		/// </summary>
		private FileAttributes ChangeAttributes(FileAttributes orgAttr)
		{
			FileAttributes resAttr = FileAttributes.None;

			foreach (FileAttributes attr in FileAttributeArray)
			{
				if (orgAttr.HasFlag(attr))
					resAttr |= attr;
			}

			return resAttr;
		}

		private void UpdateProgress()
		{
			// Converts bytes to MiB. For example, 5,242,880 bytes gives 5.
			decimal addAmount;
			lock (m_xGlobalWriteLock) { addAmount = m_dGlobalWrite / 1024 / 1024; m_dGlobalWrite = 0; }
			this.Progress += addAmount;
			// The handler gets an array holding the MiB added since the last report and the new
			// total.
			ProgressChanged(this, [addAmount, this.Progress]);
		}

		private void _CopyLog(string info)
		{
			// Every log line starts with the current time in brackets.
			CopyLog(this, $"[{DateTime.Now.ToValidFilenameTime()}] " + info);
		}

		private void Timer_Tick(object sender, ElapsedEventArgs e)
		{
			// Called on every timer interval, so listeners get progress even while one large file
			// is still copying.
			UpdateProgress();
		}
	}
}
