/*
 * Runs DiskBlockBenchmark in a temporary folder over 512 to 640 and checks the sizes it reports,
 * the size it picks, that it leaves no file and that a missing folder fails.
 */
using SyriNex.Core.Tasks;
using Xunit;

namespace SyriNex.Core.Tests
{
    public class DiskBlockBenchmarkTests
    {
        [Fact]
        public void PicksABlockSizeFromTheRangeAndLeavesNoFileBehind()
        {
            string sDir = Directory.CreateTempSubdirectory().FullName;
            DiskBlockBenchmark xBench = new DiskBlockBenchmark();
            List<object> lxSizes = new List<object>();
            xBench.ProgressChanged += (s, a) => lxSizes.Add(a[0]);
            Assert.True(xBench.Start(sDir, 512, 640).Successful);
            // Sizes go up by 64, and 640 itself is not tried.
            Assert.Equal(new object[] { 512, 576 }, lxSizes);
            Assert.Contains(xBench.ResultingBlockSize, new[] { 512, 576 });
            Assert.Empty(Directory.GetFiles(sDir));
            Assert.False(xBench.Start(Path.Combine(sDir, "missing"), 512, 640).Successful);
            Directory.Delete(sDir, true);
        }
    }
}
