/*
 * Runs queued actions on tasks, with at most maxTasks running at once, all fed by one dedicated
 * thread. Add enqueues actions and blocks the caller while maxTasks actions are already queued.
 * The thread loop dequeues an action, wakes one blocked caller, starts the action on a new Task
 * and records it in _runningTasks until it finishes. Start must come before Add, because adding is
 * only allowed between Start and Stop; WaitForAllTasksToFinish is released when the loop finds the
 * pool idle.
 */
using System.Collections.Concurrent;

namespace SyriNex.Core.Tasks
{
    public class TaskPool
    {
        public Guid ID { get; } = Guid.NewGuid();

        public event EventHandler<Exception>? ExceptionCaught;

        /// <summary>
        /// Signalled when the queue has room, which releases one Add that was blocked on a full
        /// queue.
        /// </summary>
        private System.Threading.AutoResetEvent _taskLockEvent = new System.Threading.AutoResetEvent(false);
        private readonly Lock _taskLock = new();

        /// <summary>
        /// Signalled by a finishing action when the running set had been full, so the loop can
        /// start the next action.
        /// </summary>
        private System.Threading.AutoResetEvent _runningTasksEvent = new System.Threading.AutoResetEvent(false);
        private readonly Lock _runningTasksLock = new();
        private ConcurrentDictionary<Guid, Item> _runningTasks = new ConcurrentDictionary<Guid, Item>();


        private readonly Lock _startStopLock = new();

        private readonly Lock _waitHandleLock = new();
        /// <summary>
        /// Events of callers waiting in WaitForAllTasksToFinish; the loop sets and clears all of
        /// them whenever both the queue and the running set are empty.
        /// </summary>
        private List<System.Threading.ManualResetEvent> _waitHandles = new List<System.Threading.ManualResetEvent>();

        ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

        System.Threading.Thread? _executionThread;
        System.Threading.CancellationTokenSource? _cancelTokenSource;

        int _maxTasks;
        bool _addingAllowed;


        /// <summary>
        /// maxTasks caps both the number of actions running at once and the queue length at which
        /// Add blocks.
        /// </summary>
        public TaskPool(int maxTasks = 16)
        {
            _maxTasks = maxTasks;
        }

        /// <summary>
        /// Starts the execution Thread
        /// </summary>
        public void Start()
        {
            using (_startStopLock.EnterScope())
            {
                // A non-null token source marks the pool as started, so repeated Start calls do
                // nothing.
                if (_cancelTokenSource != null)
                    return;
                _taskLock.Enter();
                _addingAllowed = true;
                _taskLock.Exit();
                _cancelTokenSource = new CancellationTokenSource();
                _executionThread = new System.Threading.Thread(_ThreadLoop);
                _executionThread.Name = "ThreadPool - " + ID;
                _executionThread.Start();
            }
        }

        /// <summary>
        /// Stops the execution Thread,<br></br>
        /// All running Taks will greacefully finish but new tasks will not be generated
        /// </summary>
        public void Stop()
        {
            using (_startStopLock.EnterScope())
            {
                if (_cancelTokenSource == null)
                    return;
                _taskLock.Enter();
                _addingAllowed = false;
                _taskLock.Exit();
                // The order matters: adding is shut off first so no new actions arrive, then the
                // loop is cancelled and joined, the actions it did not start are dropped, then
                // running actions are waited for before the state is reset.
                _cancelTokenSource.Cancel();
                _executionThread?.Join();
                _actions.Clear();
                SpinWaitForAllTasksToFinish();
                _executionThread = null;
                _cancelTokenSource.Dispose();
                _cancelTokenSource = null;
                using (_runningTasksLock.EnterScope())
                {
                    _runningTasks.Clear();
                    _actions.Clear();
                    _runningTasksEvent.Reset();
                    // Releases the Adds that were blocked on a full queue, one after another; each
                    // sees adding disallowed and returns without enqueuing.
                    _taskLockEvent.Set();
                }
            }
        }

        /// <summary>
        /// Blocks until the ThreadLoop finds no queued and no running tasks.
        /// </summary>
        public void WaitForAllTasksToFinish()
        {
            // Only the loop thread sets this event, so the call blocks until the pool has been
            // started and the loop reaches an idle pass.
            System.Threading.ManualResetEvent manualResetEvent = new System.Threading.ManualResetEvent(false);
            _waitHandleLock.Enter();
            _waitHandles.Add(manualResetEvent);
            _waitHandleLock.Exit();
            manualResetEvent.WaitOne();
        }

        /// <summary>
        /// Makes sure that actions in queue are finished
        /// </summary>
        public void SpinWaitForAllTasksToFinish()
        {
            while (true)
            {
                // Polls every 10 ms until the running set and the queue are both empty, checking
                // them together under both locks.
                _runningTasksLock.Enter();
                _taskLock.Enter();
                if (_runningTasks.Count == 0 && _actions.Count == 0)
                {
                    _taskLock.Exit();
                    _runningTasksLock.Exit();
                    break;
                }
                _taskLock.Exit();
                _runningTasksLock.Exit();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Add an action to be executed in queue<br></br>
        /// If <code>MaxTasks</code> actions are already queued all calls to this method will Pause code execution in the calling Thread.
        /// Also no new tasks will be meanwhile aquired needed causing the running tasks to finish.
        /// </summary>
        public void Add(Action action)
        {
            // Before Start, or after Stop, the action is dropped without notice.
            _taskLock.Enter();
            if (!_addingAllowed)
            {
                _taskLock.Exit();
                return;
            }
            // On a full queue the lock is released during the wait so the loop can dequeue. With
            // maxTasks at 16, the 17th action waits until the loop takes one out and signals.
            if (_actions.Count >= _maxTasks)
            {
                _taskLock.Exit(); //Exit because we wait for task to excecute and therefore be removed from queue
                _taskLockEvent.WaitOne();
                // Stop also sets this event, so a caller that wakes up checks again whether adding
                // is still allowed, and if not passes the signal on to the next blocked caller.
                if (!_addingAllowed)
                {
                    _taskLockEvent.Set();
                    return;
                }
                _taskLock.Enter(); //Reenter at a later point in time because this has to happen
            }
            _actions.Enqueue(action);
            _taskLock.Exit();
        }

        private void _ThreadLoop()
        {
            if (_cancelTokenSource == null)
                throw new NullReferenceException("Cancellation token in thread loop of TaskPool was null");

            try
            {
                while (true)
                {
                    _runningTasksLock.Enter();
                    // On an idle pass every WaitForAllTasksToFinish caller is released.
                    if (_runningTasks.Count == 0 && _actions.Count == 0)
                    {
                        _waitHandleLock.Enter();
                        _waitHandles.ForEach(h => h.Set());
                        _waitHandles.Clear();
                        _waitHandleLock.Exit();
                    }

                    if (_cancelTokenSource.IsCancellationRequested)
                    {
                        _runningTasksLock.Exit();
                        break;
                    }

                    // With all slots busy, the loop waits up to 100 ms for an action to finish,
                    // then starts over so cancellation is checked again.
                    if (_runningTasks.Count >= _maxTasks)
                    {
                        _runningTasksLock.Exit();
                        if (!_runningTasksEvent.WaitOne(100))
                            continue;
                        if (_cancelTokenSource.IsCancellationRequested)
                            continue;
                        _runningTasksLock.Enter();
                    }

                    try
                    {
                        if (!_actions.TryDequeue(out var action))
                            continue;

                        // Taking one action out leaves room in the queue, so one blocked Add is
                        // woken.
                        if (_actions.Count <= _maxTasks)
                            _taskLockEvent.Set();

                        try
                        {
                            Guid itemID = Guid.NewGuid();
                            Item item = new Item(itemID, new Task(() =>
                            {
                                try
                                {
                                    action?.Invoke();
                                }
                                catch (Exception e)
                                {
                                    ExceptionCaught?.Invoke(this, e);
                                }
                                // The running entry is removed only after the action returns or
                                // throws. wasMax is read before the removal, so the loop is
                                // signalled only when it may be waiting on a full set.
                                using (_runningTasksLock.EnterScope())
                                {
                                    bool wasMax = _runningTasks.Count >= _maxTasks;
                                    _runningTasks.TryRemove(itemID, out _);
                                    if (wasMax)
                                        _runningTasksEvent.Set();
                                }
                            }));
                            // The item is registered while the loop still holds the lock and
                            // before its task starts, so the finishing task finds its own entry.
                            if (!_runningTasks.TryAdd(item.ID, item))
                                throw new Exception("Task with the same ID already exists in TaskPool");
                            item.ExecTask.Start();
                        }
                        catch (Exception e)
                        {
                            ExceptionCaught?.Invoke(this, e);
                        }
                    }
                    finally
                    {
                        _runningTasksLock.Exit();
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Pairs a pool-assigned ID with the task that runs one action.
        /// </summary>
        struct Item(Guid id, Task execTask)
        {
            public Guid ID = id;
            public Task ExecTask = execTask;
        }
    }
}
