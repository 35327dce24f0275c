using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Shared.Base.Types;
using Xunit;
using Timeout = Shared.Base.Types.Timeout;

namespace Shared.Tests.Base
{
    public class TimeoutTests
    {
        [Fact]
        public void BehaviorsDecideExpiryAndBufferLengthensTheWait()
        {
            var timeout = new Timeout((TimePassed)10d, Timeout.Behavior.Inactive);
            var start = new Time(100);
            Assert.True(timeout.HasTimedOut(start));

            timeout.ActivateTimeout(start, Timeout.Behavior.Normal);
            Assert.False(timeout.HasTimedOut(new Time(109)));
            timeout.AddTimeoutBuffer(5);
            Assert.False(timeout.HasTimedOut(new Time(114)));
            Assert.True(timeout.HasTimedOut(new Time(115)));
            // An expired Normal timeout re-arms itself from the time it was seen to expire.
            Assert.False(timeout.HasTimedOut(new Time(120)));
            Assert.True(timeout.HasTimedOut(new Time(125)));

            timeout.TimeoutBehavior = Timeout.Behavior.ForceNeverTimeout;
            Assert.False(timeout.HasTimedOut(new Time(10000)));
        }

        [Fact]
        public void BackoffDoublesAfterEachFailureUpToTheMaximumAndRestartsAfterSuccess()
        {
            var timeout = new TimeoutIncreasing((TimePassed)2d, (TimePassed)5d);
            var now = 0d;
            double NextWait()
            {
                // An attempt: arm, fail, then find when the next attempt may run.
                timeout.ActivateTimeout(new Time(now), Timeout.Behavior.Normal);
                var armedAt = now;
                while (!timeout.HasTimedOut(new Time(now)))
                {
                    now += 1;
                }

                return now - armedAt;
            }

            Assert.Equal(2, NextWait());
            Assert.Equal(4, NextWait());
            Assert.Equal(5, NextWait());
            Assert.Equal(5, NextWait());

            timeout.TimeoutBehavior = Timeout.Behavior.Inactive;
            Assert.Equal(2, NextWait());
        }

        [Fact]
        public void BlockingTimeoutWaitsItsPeriodCancelWakesAndResetReArms()
        {
            var timeout = new BlockingTimeout(200);
            var watch = Stopwatch.StartNew();
            timeout.Timeout();
            Assert.True(watch.ElapsedMilliseconds >= 150);

            var longTimeout = new BlockingTimeout(30000);
            var waiter = Task.Run(() => longTimeout.Timeout());
            Thread.Sleep(100);
            longTimeout.Cancel();
            Assert.Throws<OperationCanceledException>(() => waiter.GetAwaiter().GetResult());
            // Cancelled stays cancelled, so a later wait ends at once too.
            Assert.Throws<OperationCanceledException>(() => longTimeout.Timeout());

            timeout.Cancel();
            timeout.Reset();
            watch.Restart();
            timeout.Timeout();
            Assert.True(watch.ElapsedMilliseconds >= 150);
        }
    }
}
