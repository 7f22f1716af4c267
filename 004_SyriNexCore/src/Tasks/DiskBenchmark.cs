/*
 * Measures sequential write and read speed in MB/s for the disk that holds a given directory.
 * Start checks the path and raises TaskBegins. It then asks Windows for the volume's sectors per
 * cluster and bytes per sector, and fills m_acData with random bytes totalling 4096 clusters.
 * RunTest writes that buffer repeatedly to a temporary file, reads it back, and writes it again
 * over the same file. It stores ReadSpeed, keeps the faster write pass in WriteSpeed, and deletes
 * the file. TaskFinished follows, so the speed properties are current only after Start returns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace SyriNex.Core.Tasks
{
    public class DiskBenchmark : ITask
    {
        /// <summary>
        /// Win32 call that returns the cluster layout of the volume at a given root. Start passes
        /// the root of the test path and uses the first two outputs to size the buffer.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private protected static extern bool GetDiskFreeSpace(string lpRootPathName, out ulong lpSectorsPerCluster, out ulong lpBytesPerSector, out ulong lpNumberOfFreeClusters, out ulong lpTotalNumberOfClusters);

        /// <summary>
        /// Buffer written in every pass. Its length is also the block size for both writes and
        /// reads in RunTest.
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

        /// <summary>
        /// Megabytes per second, where a megabyte is 1024 × 1024 bytes. Set only by RunTest.
        /// </summary>
        public decimal WriteSpeed
        {
            get; private set;
        }

        public decimal ReadSpeed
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
        /// <param name="Parameters">0: path to test</param>
        /// <returns></returns>
        public (bool Successful, string Error) Start(params object[] Parameters)
        {
            try
            {
                string sPath = "";

                // A non-string parameter leaves the path empty, so the check below fails. An empty
                // parameter array throws IndexOutOfRangeException, which the catch passes on.
                if (Parameters[0] is string)
                {
                    sPath = (string)Parameters[0];
                }

                if (string.IsNullOrWhiteSpace(sPath) || !Directory.Exists(sPath))
                {
                    return (false, "Path parameter invalid");
                }

                // tell people who care about this that the task is beginning
                this.TaskBegins?.Invoke(this, new EventArgs());

                // get cluster size
                ulong cluster, sector, freeClusters, clusters;
                // Despite its name, cluster receives sectors per cluster and sector receives bytes
                // per sector, so their product is the cluster size in bytes.
                string sRoot = Path.GetPathRoot(Path.GetFullPath(sPath));
                if (!sRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    sRoot += Path.DirectorySeparatorChar;
                if (!GetDiskFreeSpace(sRoot, out cluster, out sector, out freeClusters, out clusters))
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // get data - 4096 clusters of data
                this.m_acData = new byte[cluster * sector * 256 * 16];
                // Example: 8 sectors per cluster of 512 bytes give 4096-byte clusters, and 4096 of
                // those make a 16 MiB buffer, filled here with random bytes.
                Random rng = new Random();
                rng.NextBytes(this.m_acData);

                // do the thing!
                this.RunTest(sPath);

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
        /// Writes and reads the test data a set amount of times to a file in the given path and stores the speeds in MB/s.
        /// </summary>
        /// <param name="sTestPath">Path to the directory to write the test file into</param>
        private void RunTest(string sTestPath)
        {
            try
            {
                decimal written = 0;
                int blockSize = this.m_acData.Length;
                // Pass counter. It is reset to 0 before each phase, so all three phases run iter
                // times.
                long sp = 0;

                // test path + random file name
                sTestPath = Path.Combine(sTestPath, Path.GetRandomFileName());

                // write the data n number of times
                Stopwatch clock = new Stopwatch();

                int size = blockSize;
                long iter = 5000;
                // Caps each pass at 8 GiB of data. With a 16 MiB buffer the limit is 512, which is
                // below 5000, so iter becomes 512. A 1 MiB buffer gives 8192, so iter stays 5000.
                long limit = 8L * 1024 * 1024 * 1024 / size;

                if (limit < iter)
                    iter = limit;

                // write
                using (FileStream stream = new FileStream(sTestPath, FileMode.Create, FileAccess.Write))
                {
                    // Timing starts after the file is created, so creating it is not counted.
                    clock.Start();

                    while (sp < iter)
                    {
                        stream.Write(this.m_acData, 0, blockSize);
                        written += (decimal)blockSize;
                        sp++;
                    }

                    // Flushing before the clock stops includes the stream's buffered bytes in the
                    // timed write.
                    stream.Flush();

                    clock.Stop();

                    // Bytes per second divided by 1024 twice gives MB/s. For example, 8 GiB
                    // written in 16 s gives 512.
                    this.WriteSpeed = (written / (decimal)clock.Elapsed.TotalSeconds) / 1024 / 1024;
                }

                // reset
                written = 0;
                sp = 0;

                // read
                using (FileStream stream = new FileStream(sTestPath, FileMode.Open, FileAccess.Read))
                {
                    // The read buffer matches the write block, so each read asks for one block.
                    byte[] buff = new byte[blockSize];

                    clock.Restart();

                    while (sp < iter)
                    {
                        // Read may return fewer bytes than asked, or 0 at end of file. The total
                        // therefore counts bytes actually returned, while the loop still runs iter
                        // times.
                        written += stream.Read(buff, 0, blockSize);
                        sp++;
                    }

                    stream.Flush();

                    clock.Stop();

                    this.ReadSpeed = (written / (decimal)clock.Elapsed.TotalSeconds) / 1024 / 1024;
                }

                // reset
                written = 0;
                sp = 0;

                // write again
                using (FileStream stream = new FileStream(sTestPath, FileMode.Open, FileAccess.Write))
                {
                    // FileMode.Open reuses the existing file, so this pass overwrites its data
                    // from the start instead of creating a new file.
                    clock.Restart();

                    while (sp < iter)
                    {
                        stream.Write(this.m_acData, 0, blockSize);
                        written += (decimal)blockSize;
                        sp++;
                    }

                    stream.Flush();

                    clock.Stop();

                    decimal wa = (written / (decimal)clock.Elapsed.TotalSeconds) / 1024 / 1024;
                    // Only the faster of the two write passes is kept in WriteSpeed.
                    if (wa > this.WriteSpeed)
                    {
                        this.WriteSpeed = wa;
                    }
                }

            }
            catch
            {
                throw;
            }
            finally
            {
                // delete the file
                if (File.Exists(sTestPath))
                    File.Delete(sTestPath);
            }
        }
    }
}
