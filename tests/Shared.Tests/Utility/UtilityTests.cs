using System.IO;
using System.Threading;
using Shared.Utility;
using Xunit;

namespace Shared.Tests.Utility
{
    public class UtilityTests
    {
        [Fact]
        public void RemoveFolderRemovesATreeWithSubfoldersAndReportsSuccess()
        {
            var root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            File.WriteAllText(Path.Combine(root, "a", "b", "f.txt"), "x");

            // The folder is removed together with its nested subfolders and file, and true reports
            // success.
            Assert.True(Filesystem.RemoveFolder(root));
            Assert.False(Directory.Exists(root));
        }

        [Fact]
        public void SchedulerWithoutAutoScheduleFiresOnce()
        {
            var count = 0;
            // With false, the scheduler does not schedule itself again after firing.
            var scheduler = new UpdateScheduler(50, false);
            scheduler.Triggered += () => Interlocked.Increment(ref count);
            scheduler.ScheduleNewUpdate();
            Assert.True(SpinWait.SpinUntil(() => count > 0, 5000));
            // Leaves time for any repeat firing before the count is checked.
            Thread.Sleep(500);
            scheduler.Reset();

            Assert.Equal(1, count);
        }
    }
}
