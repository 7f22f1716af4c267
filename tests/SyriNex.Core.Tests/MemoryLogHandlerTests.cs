/*
 * Checks that MemoryLogHandler stores entries under a key added with AddLog, raises LogChanged for
 * each entry, stamps the time only when LogTime is on, and has no log for a key never added.
 */
using Xunit;

namespace SyriNex.Core.Tests
{
    public class MemoryLogHandlerTests
    {
        public enum ELog { Chat, Error }

        [Fact]
        public void LogsEntriesUnderTheirRegisteredKey()
        {
            MemoryLogHandler<ELog> xLogs = new MemoryLogHandler<ELog> { LogTime = false };
            List<string> xHeard = new List<string>();
            // Count is read in the handler, so the entry is stored before LogChanged fires.
            xLogs.LogChanged += (s, sLog) => xHeard.Add(sLog + ":" + xLogs.GetLog(ELog.Chat).Count);
            xLogs.AddLog(ELog.Chat);
            xLogs.Log(ELog.Chat, "hello");
            xLogs.LogTime = true;
            xLogs.Log(ELog.Chat, "world");
            Assert.Equal("hello", xLogs.GetLog(ELog.Chat)[0]);
            Assert.Equal(new[] { "Chat:1", "Chat:2" }, xHeard);
            Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d:\d{4}\] - world$", xLogs.GetLog(ELog.Chat)[1]);
            Assert.False(xLogs.HasLog(ELog.Error));
            Assert.Null(xLogs.GetLog(ELog.Error));
        }
    }
}
