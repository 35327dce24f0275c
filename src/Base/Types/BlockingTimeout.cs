using System;
using System.Threading;

namespace Shared.Base.Types
{
    /// <summary>
    /// A wait of a fixed period that another thread can end early. Cancel wakes every waiter with
    /// OperationCanceledException and keeps the timeout cancelled, so a later wait also ends at
    /// once, until Reset re-arms it.
    /// </summary>
    public class BlockingTimeout
    {
        private readonly int _milliseconds;
        private readonly ManualResetEventSlim _cancelled = new ManualResetEventSlim(false);

        public BlockingTimeout(int milliseconds)
        {
            _milliseconds = milliseconds;
        }

        /// <summary>
        /// Blocks for the period; throws OperationCanceledException when cancelled.
        /// </summary>
        public void Timeout()
        {
            if (_cancelled.Wait(_milliseconds))
            {
                throw new OperationCanceledException("The timeout was cancelled.");
            }
        }

        public void Cancel()
        {
            _cancelled.Set();
        }

        public void Reset()
        {
            _cancelled.Reset();
        }
    }
}
