/*
 * Checks TaskManager: RunTask passes its argument and keeps Result or Error on the returned
 * TaskProperties, PropertyChanged reports TaskCount on start and on removal, and a second run of
 * one task throws without leaving an entry.
 */
using SyriNex.Core.Tasks;
using Xunit;

namespace SyriNex.Core.Tests
{
    public class TaskManagerTests
    {
        [Fact]
        public void RunTaskPassesTheArgumentsAndKeepsResultOrError()
        {
            TaskManager xManager = new TaskManager();
            // The object[] { 21 } arrives as o, so the function unwraps element 0 and gives 42.
            TaskProperties xTask = xManager.RunTask(o => (int)((object[])o)[0] * 2, new object[] { 21 }, "double");
            TaskProperties xFailing = xManager.RunTask(o => throw new InvalidOperationException(), name: "fail");
            xTask.Wait(CancellationToken.None, 5000);
            xFailing.Wait(CancellationToken.None, 5000);
            Assert.Equal(42, xTask.Result);
            Assert.IsType<InvalidOperationException>(xFailing.Error);
        }

        [Fact]
        public void TaskCountIsAnnouncedOnAddAndOnRemoval()
        {
            TaskManager xManager = new TaskManager();
            List<int> liCounts = new List<int>();
            using ManualResetEventSlim xEmpty = new ManualResetEventSlim();
            xManager.PropertyChanged += (s, e) =>
            {
                // Events may come from task threads, so the list is locked.
                lock (liCounts) liCounts.Add(xManager.TaskCount);
                // Signalled at zero, so the test waits for the removal event and not just the
                // start.
                if (xManager.TaskCount == 0) xEmpty.Set();
            };
            xManager.RunTask(o => null);
            Assert.True(xEmpty.Wait(5000));
            Assert.Equal(new[] { 1, 0 }, liCounts);
        }

        [Fact]
        public void StartingATaskTwiceLeavesNoStaleEntry()
        {
            TaskManager xManager = new TaskManager();
            TaskProperties xTask = xManager.CreateTask(o => null, "once");
            xManager.RunTask(xTask);
            Assert.Throws<InvalidOperationException>(() => xManager.RunTask(xTask));
            xTask.Wait(CancellationToken.None, 5000);
            // Wait can return before the entry is removed, so the count is polled.
            SpinWait.SpinUntil(() => xManager.TaskCount == 0, 5000);
            Assert.Equal(0, xManager.TaskCount);
        }
    }
}
