using SyriNex.Core.Tasks;
using Xunit;

namespace SyriNex.Core.Tests
{
    public class TaskPoolTests
    {
        [Fact]
        public void RunsEveryAddedActionAndWaitsForThem()
        {
            TaskPool xPool = new TaskPool(2);
            xPool.Start();
            int iDone = 0;
            for (int i = 0; i < 5; i++)
                xPool.Add(() => { Thread.Sleep(20); Interlocked.Increment(ref iDone); });
            xPool.WaitForAllTasksToFinish();
            Assert.Equal(5, iDone);
            xPool.Stop();
            xPool.Add(() => iDone++);
            // a stopped pool drops the action: it does not run once the pool starts again
            xPool.Start();
            xPool.WaitForAllTasksToFinish();
            Assert.Equal(5, iDone);
            xPool.Stop();
        }

        [Fact]
        public void AThrowingActionIsReportedAndDoesNotBlockWaiting()
        {
            TaskPool xPool = new TaskPool(2);
            Exception xCaught = null;
            xPool.ExceptionCaught += (s, e) => xCaught = e;
            xPool.Start();
            xPool.Add(() => throw new InvalidOperationException("boom"));
            Assert.True(Task.Run(xPool.WaitForAllTasksToFinish).Wait(5000));
            Assert.IsType<InvalidOperationException>(xCaught);
            xPool.Stop();
        }

        [Fact]
        public void StopWithAQueuedActionEndsOnceTheRunningOneIs()
        {
            TaskPool xPool = new TaskPool(1);
            ManualResetEventSlim xRelease = new ManualResetEventSlim();
            bool bQueuedRan = false;
            xPool.Start();
            xPool.Add(() => xRelease.Wait());
            xPool.Add(() => bQueuedRan = true);
            // more callers block in Add on the full queue (one may pass on a leftover signal); Stop
            // must release every one
            Thread[] atAdd = new Thread[3];
            for (int i = 0; i < atAdd.Length; i++)
            {
                atAdd[i] = new Thread(() => xPool.Add(() => bQueuedRan = true)) { IsBackground = true };
                atAdd[i].Start();
            }
            SpinWait.SpinUntil(() => atAdd.All(t => (t.ThreadState & (ThreadState.WaitSleepJoin | ThreadState.Stopped)) != 0), 5000);
            // Stop runs on its own thread; it waits, cancelled, until the running action ends
            Thread tStop = new Thread(xPool.Stop);
            tStop.Start();
            SpinWait.SpinUntil(() => tStop.ThreadState == ThreadState.WaitSleepJoin);
            xRelease.Set();
            Assert.True(tStop.Join(5000));
            Assert.All(atAdd, t => Assert.True(t.Join(5000)));
            Assert.False(bQueuedRan);
        }
    }
}
