using System.Diagnostics;

namespace Shared.Base.Types
{
    /// <summary>
    /// Measures the time from its creation to Stop, for the debug log.
    /// </summary>
    public class Timing
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public void Stop()
        {
            _stopwatch.Stop();
        }

        public string DiffString()
        {
            return $"{_stopwatch.Elapsed.TotalMilliseconds:0} ms";
        }
    }
}
