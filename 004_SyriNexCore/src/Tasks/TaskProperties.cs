/*
 * Wraps a function in an unstarted Task that passes the Arg array as the function's single
 * argument, stores the return value in Result and stores any exception in Error. A removal
 * callback runs once the task completes, and the owner is the one who starts the task.
 */
using SyriNex.Core.LibTools;

namespace SyriNex.Core.Tasks
{
    public class TaskProperties
    {
        public string Name { get; init; }
        public CancellationToken CancelToken { get; init; }
        public TaskStatus Status => TaskToExecute.Status;
        public Exception? Error { get; private set; } = null;
        public object? Result { get; private set; } = null;

        internal Task TaskToExecute { get; init; }
        internal object[] Arg { get; init; }

        internal TaskProperties(Func<object, object> actionToRun, string name, CancellationToken token, Action<TaskProperties> removalCallback, params object[]? args)
        {
            Name = name;
            CancelToken = token;
            Arg = args;

            // Exceptions are caught inside, so the task normally completes without faulting and
            // Error holds the exception that was thrown.
            TaskToExecute = new Task(() =>
            {
                try
                {
                    var result = actionToRun(Arg);
                    Result = result;
                }
                catch (Exception e)
                {
                    Error = e;
                }
            });
            // Fills Error only when the task faulted and Error was not already set.
            TaskToExecute.ContinueWith(e =>
            {
                if (Error != null) return;
                Error = e.Exception;
            }
            , TaskContinuationOptions.OnlyOnFaulted);

            TaskToExecute.ContinueWith(e => removalCallback(this));
        }

        /// <summary>
        /// A maxWaitTime of -1 waits without limit. A timeout returns without any signal, and
        /// cancelling the token throws OperationCanceledException.
        /// </summary>
        public void Wait(CancellationToken cancelToken, int maxWaitTime = -1)
        {
            TaskToExecute.Wait(maxWaitTime, cancelToken);
        }
    }
}
