/*
 * Finds the write block size that a directory's disk handles fastest. Start reads a path and a
 * block-size range from its parameters and raises TaskBegins. For each size from the lower limit
 * up to, but not including, the upper limit in steps of 64, it fills m_acData with random bytes
 * and calls RunTest, which times 1000 writes of that buffer to a temporary file. The size with the
 * highest returned figure is kept in ResultingBlockSize before TaskFinished is raised. RunTest
 * reads the buffer that Start left in m_acData, so Start must fill it before each call.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SyriNex.Core.Tasks
{
    public class DiskBlockBenchmark : ITask
    {
        /// <summary>
        /// Test buffer shared by Start, which replaces it with fresh random bytes for each block
        /// size, and RunTest, which takes its length as the block size.
        /// </summary>
        private byte[] m_acData;

        /// <summary>
        /// Each event starts with an empty delegate, so raising it works even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler TaskBegins = delegate { };

        public event EventHandler TaskFinished = delegate { };

        public event EventHandler<object[]> ProgressChanged = delegate { };

        public event EventHandler<ETaskState> StateChanged = delegate { };

        private ETaskState _State;

        public ETaskState State
        {
            get { return _State; }
            private set
            {
                _State = value;
                this.StateChanged?.Invoke(this, _State);
            }
        }

        public decimal Min { get { return 0; } }

        public decimal Progress { get { return 0; } }

        public decimal Max { get { return 0; } }

        /// <summary>
        /// Stop, Pause, Resume and Configure all throw NotSupportedException, and these flags
        /// report that.
        /// </summary>
        public bool CanStop { get { return false; } }

        public bool CanPause { get { return false; } }

        public int ResultingBlockSize
        {
            get; private set;
        }

        public void Configure(params object[] Parameters)
        {
            throw new NotSupportedException();
        }

        public void Pause()
        {
            throw new NotSupportedException();
        }

        public void Resume()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="Parameters">0: path to test, 1: lower block size limit, 2: higher block size limit</param>
        /// <returns></returns>
        public (bool Successful, string Error) Start(params object[] Parameters)
        {
            try
            {
                string sPath = "";
                int iMinBlock = 0;
                int iMaxBlock = 0;

                // A parameter of the wrong type keeps its default: an empty path fails the check
                // below, and a limit stays 0. Fewer than three parameters throws
                // IndexOutOfRangeException, which the catch passes on.
                if (Parameters[0] is string)
                {
                    sPath = (string)Parameters[0];
                }

                if (Parameters[1] is int)
                {
                    iMinBlock = (int)Parameters[1];
                }

                if (Parameters[2] is int)
                {
                    iMaxBlock = (int)Parameters[2];
                }

                if (string.IsNullOrWhiteSpace(sPath) || !Directory.Exists(sPath))
                {
                    return (false, "Path parameter invalid");
                }

                // reset
                this.ResultingBlockSize = 0;

                // Highest speed seen so far. Because it starts at 0, a size is kept only if
                // RunTest returns more than 0.
                long lastSpeed = 0;

                // tell people who care about this that the task is beginning
                this.TaskBegins?.Invoke(this, new EventArgs());

                // go through block sizes
                for (int blockSize = iMinBlock; blockSize < iMaxBlock; blockSize += 64)
                {
                    // tell people who care that progress has changed
                    this.ProgressChanged?.Invoke(this, new object[] { blockSize });

                    // generate data of size
                    this.m_acData = new byte[blockSize];
                    // Every block size gets new random contents before its timed writes.
                    Random rng = new Random();
                    rng.NextBytes(this.m_acData);

                    // do the thing!
                    long result = this.RunTest(sPath);

                    // The strict comparison keeps the smaller size on a tie. Example: limits 512
                    // and 768 test 512, 576, 640 and 704. If 576 and 640 both return 90 and the
                    // rest return less, ResultingBlockSize ends as 576. If the lower limit is not
                    // below the upper one, nothing is tested and the result stays 0.
                    if (result > lastSpeed)
                    {
                        lastSpeed = result;
                        this.ResultingBlockSize = blockSize;
                    }
                }

                // tell people who care that the task is done
                this.TaskFinished?.Invoke(this, new EventArgs());

                return (true, "Test succesful, result in ResultingBlockSize property");
            }
            catch
            {
                throw;
            }
        }

        public void Stop()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes the test data a set amount of times to a file in the given path and returns the measured speed.
        /// </summary>
        /// <param name="sTestPath">Path to the directory to write the test file into</param>
        private long RunTest(string sTestPath)
        {
            try
            {
                long written = 0;
                // The block size comes from the buffer Start just filled, so RunTest must only be
                // called after m_acData is set.
                int blockSize = this.m_acData.Length;
                int i = 0;

                // test path + random file name
                sTestPath = Path.Combine(sTestPath, Path.GetRandomFileName());

                // write the data n number of times
                Stopwatch clock = new Stopwatch();
                // FileMode.Create makes or truncates the randomly named file. The clock starts
                // only once the file is open and stops before the stream is disposed, so opening
                // and closing are not timed.
                try
                {
                using (FileStream stream = new FileStream(sTestPath, FileMode.Create, FileAccess.Write))
                {
                    clock.Start();

                    // Always 1000 writes of the whole buffer, so a 4096-byte block writes
                    // 4,096,000 bytes in total.
                    while (i < 1000)
                    {
                        stream.Write(this.m_acData, 0, blockSize);
                        written += blockSize;
                        i++;
                    }

                    clock.Stop();
                }
                }
                finally
                {
                    // delete the file
                    File.Delete(sTestPath);
                }

                // return block size per millisecond
                long elapsed = Math.Max(1L, clock.ElapsedMilliseconds);
                // Elapsed time is clamped to at least 1 ms, which avoids dividing by zero on very
                // fast runs. The integer result is block bytes per millisecond: 4096 bytes over 8
                // ms gives 512.
                return blockSize / elapsed;
            }
            catch
            {
                throw;
            }
        }
    }
}
