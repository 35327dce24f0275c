using System.Threading;
using Shared.Debug;

namespace Shared.Utility.Thread
{
    /// <summary>
    /// Starts a named dedicated thread and returns a handle for joining it. The locked counter only
    /// numbers the starts in trace logs.
    /// </summary>
    public static class LongThread
    {
        private static int _threadCount;
        private static readonly object ThreadCountLocker = new object();
        
        public static LongThreadHandle Run(ThreadStart func, string name)
        {
            int count;
            lock (ThreadCountLocker)
            {
                // The number is captured inside the lock, so each log line shows this call's count
                // even when threads start concurrently.
                count = ++_threadCount;
            }

            // The guard skips building the message when trace logging is off.
            if (Log.IsTraceEnabled)
            {
                Log.Trace($"Starting thread {name} (count #{count})");
            }

            var thread = new System.Threading.Thread(func) { Name = name };
            thread.Start();

            if (Log.IsTraceEnabled)
            {
                Log.Trace($"Started thread {name} (count #{count}, Id:{thread.ManagedThreadId})");
            }

            return new LongThreadHandle(thread);
        }
    }
}
