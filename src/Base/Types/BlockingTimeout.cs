using System;
using System.Threading;

namespace Shared.Base.Types
{
    /// <summary>
    /// A wait of a fixed period that another thread can end early. Cancel ends the wait in progress,
    /// or the next one when none is, with OperationCanceledException; the wait after that is a whole
    /// one again. Reset drops a cancel that no wait has taken.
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
                _cancelled.Reset();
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
