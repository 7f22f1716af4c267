/*
 * Base class for copy tasks. It holds the failed (source, destination) list, the buffer size and
 * the network flags for derived classes, along with shared state, settings and events. Every
 * operation except the failed-file queries throws NotImplementedException, so a derived task
 * overrides only what it supports.
 */
using System.Runtime.InteropServices;

namespace SyriNex.Core.Tasks
{
	public abstract class CopyTask : ITask
	{
		/// <summary>
		/// Each entry is one failed (source, destination) pair, added during copying and read back
		/// for a retry.
		/// </summary>
		protected ConcurrentList<(string, string)> m_lsFailedFiles = new ConcurrentList<(string, string)>(false);
		protected string m_sDestinationCache = "";
		/// <summary>
		/// Buffer size in bytes, 16 KiB by default, used for file streams and copy chunks. Derived
		/// tasks replace it.
		/// </summary>
		protected int WRSpeed = 16 * 1024;
		private ETaskState _State;
		protected bool IsNetworkSource;
		protected bool IsNetworkDestination;
		/// <summary>
		/// The Win32 call returns sectors per cluster and bytes per sector for a drive root.
		/// Multiplying them gives the cluster size.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpace", CharSet = CharSet.Auto, SetLastError = true)]
		private protected static extern bool GetDiskFreeSpace(string lpRootPathName, out ulong lpSectorsPerCluster, out ulong lpBytesPerSector, out ulong lpNumberOfFreeClusters, out ulong lpTotalNumberOfClusters);

		/// <summary>
		/// Waits until the event is signalled, asking fnStop after every timeout whether to give up.
		/// Returns false if fnStop answered true, i.e. the run was stopped or the other side failed.
		/// </summary>
		private protected static bool WaitForSignal(WaitHandle xEvent, int iTimeout, Func<bool> fnStop)
		{
			while (!xEvent.WaitOne(iTimeout))
			{
				if (fnStop()) { return false; }
			}
			return true;
		}

		public ETaskState State
		{
			get => _State;
			// Every assignment raises StateChanged, even when the value does not change.
			private set
			{
				_State = value;
				StateChanged(this, _State);
			}
		}
		public decimal Min { get; protected set; }
		public decimal Progress { get; protected set; }
		public decimal Max { get; protected set; }
		public bool CanStop { get; protected set; }
		public bool CanPause { get; protected set; }
		public int? ReportRate { get; protected set; }
		public bool OverrideExisting { get; protected set; }

		public virtual void Configure(params object[] Parameters)
		{
			throw new NotImplementedException();
		}

		public virtual void Pause()
		{
			throw new NotImplementedException();
		}

		public virtual void Resume()
		{
			throw new NotImplementedException();
		}

		public virtual (bool Successful, string Error) Start(params object[] Parameters)
		{
			throw new NotImplementedException();
		}

		public virtual Task AwaitStart(params object[] Parameters)
		{
			throw new NotImplementedException();
		}

		public virtual void Stop()
		{
			throw new NotImplementedException();
		}

		public virtual (bool Successful, string Error) RetryFailedFiles()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// By default a task reports no failed files, even if the list has entries.
		/// </summary>
		public virtual bool HasFailedFiles()
		{
			return false;
		}

		public virtual ConcurrentList<(string, string)> GetFailedFiles()
		{
			return m_lsFailedFiles;
		}

		public virtual event EventHandler TaskBegins = (e, h) => { };

		public virtual event EventHandler TaskFinished = (e, h) => { };

		public virtual event EventHandler<object[]> ProgressChanged = (e, h) => { };

		public virtual event EventHandler<string> CurrentSourcePathChanged = (e, h) => { };
		public virtual event EventHandler<string> CurrentFile = (e, h) => { };

		public virtual event FailedFilesEvent FailedFiles = (e, h, i) => { };

		public virtual event EventHandler<string> CopyLog = (e, h) => { };

		public event EventHandler<ETaskState> StateChanged = (e, h) => { };
	}
}
