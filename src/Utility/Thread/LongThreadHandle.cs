using System.Threading;
using Shared.Debug;

namespace Shared.Utility.Thread
{
    /// <summary>
    /// Wraps a started thread so callers can block until it ends.
    /// </summary>
    public class LongThreadHandle
    {
        readonly System.Threading.Thread _thread;
        
        public LongThreadHandle(System.Threading.Thread thread)
        {
            this._thread = thread;
        }

        public void Wait()
        {
            Log.Trace($"Waiting for thread #{_thread.ManagedThreadId} ...");
            // Join has no timeout, so Wait blocks for as long as the thread runs.
            _thread.Join();
            Log.Trace($"Waiting for thread #{_thread.ManagedThreadId} DONE...");
        }
    }
}
