/*
 * The common surface of the library's long-running tasks (copy tasks and disk benchmarks): their
 * life-cycle calls, progress range and state, and the events a caller watches.
 */
namespace SyriNex.Core.Tasks
{
	public interface ITask
	{
		event EventHandler TaskBegins;
		event EventHandler TaskFinished;
		event EventHandler<object[]> ProgressChanged;
		event EventHandler<ETaskState> StateChanged;

		ETaskState State { get; }
		decimal Min { get; }
		decimal Progress { get; }
		decimal Max { get; }
		bool CanStop { get; }
		bool CanPause { get; }

		void Configure(params object[] Parameters);
		void Pause();
		void Resume();
		(bool Successful, string Error) Start(params object[] Parameters);
		void Stop();
	}

	public enum ETaskState
	{
		Idle,
		Scanning,
		Running,
		Finished
	}

	/// <summary>
	/// Raised by a copy task for a file it could not copy: the sender, the source and the destination.
	/// </summary>
	public delegate void FailedFilesEvent(object sender, string sSource, string sDestination);
}
