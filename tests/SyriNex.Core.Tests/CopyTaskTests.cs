using SyriNex.Core.Tasks;
using Xunit;

namespace SyriNex.Core.Tests
{
    public class CopyTaskTests
    {
        [Fact]
        public void ReportCopyTaskCopiesFilesByteForByteAndReportsAllProgress()
        {
            string sSource = Directory.CreateTempSubdirectory().FullName;
            string sDestination = Path.Combine(sSource, "out") + "/";
            // 40000 bytes: two full 16384-byte chunks and a last one of 7232.
            byte[] acData = new byte[40000];
            new Random(1).NextBytes(acData);
            File.WriteAllBytes(Path.Combine(sSource, "a.bin"), acData);
            File.WriteAllBytes(Path.Combine(sSource, "b.bin"), acData[..100]);
            ReportCopyTask xTask = new ReportCopyTask();
            using ManualResetEventSlim xDone = new ManualResetEventSlim();
            xTask.TaskFinished += (s, e) => xDone.Set();
            Assert.True(xTask.Start(Path.Combine(sSource, "a.bin") + "|" + Path.Combine(sSource, "b.bin"), sDestination, true).Item1);
            Assert.True(xDone.Wait(5000));
            Assert.Equal(acData, File.ReadAllBytes(sDestination + "a.bin"));
            Assert.Equal(acData[..100], File.ReadAllBytes(sDestination + "b.bin"));
            Assert.Equal(xTask.Max, xTask.Progress);
            Directory.Delete(sSource, true);
        }

        // A UNC source skips the Windows-only disk query; the unreachable share then fails the path
        // check that follows the parameter check, instead of the bool failing the parameter check.
        [Theory]
        [InlineData(typeof(SimpleCopyTask))]
        [InlineData(typeof(AsynchronousCopyTask))]
        [InlineData(typeof(ThreadedCopy))]
        public void CopyTasksAcceptTheBoolThirdParameter(Type xType)
        {
            CopyTask xTask = (CopyTask)Activator.CreateInstance(xType);
            ArgumentException xError = Assert.Throws<ArgumentException>(() => xTask.Start(@"\\srv\share\a.txt", Path.GetTempPath(), true));
            Assert.Contains("is not valid", xError.Message);
        }

        [Fact]
        public void ReportCopyTaskFinishesWhenTheDestinationFolderIsMissing()
        {
            string sSource = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(sSource, "a.bin"), new byte[10]);
            ReportCopyTask xTask = new ReportCopyTask();
            using ManualResetEventSlim xDone = new ManualResetEventSlim();
            xTask.TaskFinished += (s, e) => xDone.Set();
            Assert.True(xTask.Start(Path.Combine(sSource, "a.bin"), Path.Combine(sSource, "missing") + "/").Item1);
            Assert.True(xDone.Wait(5000));
            Assert.NotEqual(ETaskState.Running, xTask.State);
            // A folder that cannot be read (here, as its copy builds Windows paths) ends Idle, not Finished
            xDone.Reset();
            Assert.True(xTask.Start(sSource, Path.Combine(sSource, "out") + "/", true).Item1);
            Assert.True(xDone.Wait(5000));
            Assert.Equal(ETaskState.Idle, xTask.State);
            Directory.Delete(sSource, true);
        }
    }
}
