/*
 * Keeps the set of tasks it has started and exposes their count with change notification. Every
 * TaskProperties it creates gets a callback that removes it from the set when its task completes.
 * RunTask adds the task, notifies TaskCount and starts it, reporting each step through the Log
 * event.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SyriNex.Core.Tasks
{
    public class TaskManager : INotifyPropertyChanged
    {
        private ConcurrentList<TaskProperties> _tasks = new ConcurrentList<TaskProperties>(false);
        public int TaskCount => _tasks.Count;

        public event PropertyChangedEventHandler? PropertyChanged;
        public event Action<string>? Log;

        #region Task
        /// <summary>
        /// Creates the task but neither starts nor tracks it; pass it to RunTask to run it. With no
        /// arguments given, the action receives an empty array.
        /// </summary>
        public TaskProperties CreateTask(Func<object, object> action, string name = "")
        {
            return new TaskProperties(action, name, default, _InnerCallback);
        }

        public TaskProperties CreateTask(Func<object, object> action, object[] args, string name = "")
        {
            return new TaskProperties(action, name, default, _InnerCallback, args);
        }

        public TaskProperties RunTask(Func<object, object> action, object[]? args = null, string name = "")
        {
            TaskProperties task = new TaskProperties(action, name, default, _InnerCallback, args??Array.Empty<object>());
            RunTask(task);
            return task;
        }

        /// <summary>
        /// The task is tracked before it starts. Task.Start throws InvalidOperationException if
        /// this task was already started; that error is logged and rethrown.
        /// </summary>
        public void RunTask(TaskProperties task)
        {
            _Log("Starting task: " + task.Name);
            _tasks.Add(task);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TaskCount)));
            try
            {
                task.TaskToExecute.Start();
            }
            catch (Exception e)
            {
                _LogError("Failed to start task " + task.Name + ": " + e.Message);
                _tasks.Remove(task);
                Changed(nameof(TaskCount));
                throw;
            }
            _Log("Task start " + task.Name + " completed");
        }
        private void _Log(string message)
        {
            Log?.Invoke("[LogManager] "+message);
        }
        private void _LogError(string message)
        {
            Log?.Invoke("[LogManager] Error:"+message);
        }
        #endregion
        #region Base
        protected void SetProperty<T>(ref T prop, T value, [CallerMemberName] string member = "")
        {
            // A null current value always counts as a change, even when the new value is also
            // null.
            bool changed = prop is null || !prop.Equals(value);
            prop = value;
            if (changed)
                Changed(member);
        }

        protected void Changed([CallerMemberName] string member = "")
        {
            PropertyChangedEventHandler? propertyChanged = PropertyChanged;
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(member));
        }
        #endregion

        /// <summary>
        /// Passed to every TaskProperties and run by its continuation once the task ends, whatever
        /// the outcome.
        /// </summary>
        private void _InnerCallback(TaskProperties taskProp)
        {
            _tasks.Remove(taskProp);
            Changed(nameof(TaskCount));
        }
    }
}
