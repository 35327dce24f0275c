using System.IO;
using Shared.Debug;
using Xunit;

namespace Shared.Tests.Base
{
    public class LogTests
    {
        [Fact]
        public void OnlyMessagesAtOrAboveTheLevelAreWritten()
        {
            var previousLevel = Log.Level;
            var previousError = System.Console.Error;
            var output = new StringWriter();
            System.Console.SetError(output);
            try
            {
                Log.Level = LogLevel.Warn;
                Log.Info("info-line");
                Log.Warn("warn-line");
                Log.Fatal("fatal-line");
                Assert.False(Log.IsDebugEnabled);

                Log.Level = LogLevel.Dump;
                Log.Dump("dump-line");
                Assert.True(Log.IsTraceEnabled);
            }
            finally
            {
                Log.Level = previousLevel;
                System.Console.SetError(previousError);
            }

            var text = output.ToString();
            Assert.DoesNotContain("info-line", text);
            Assert.Contains("[Warn] warn-line", text);
            Assert.Contains("[Fatal] fatal-line", text);
            Assert.Contains("[Dump] dump-line", text);
        }
    }
}
