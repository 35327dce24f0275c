/*
 * Issues process-wide sequential ids as strings, starting at "1". The lock keeps concurrent
 * callers from reading the same incremented value.
 */
namespace Shared.Utility
{
    public static class IdGenerator
    {
        private static readonly object _idLock = new object();
        private static int _uniqueId;

        public static string GenerateNewId()
        {
            lock (_idLock)
            {
                ++_uniqueId;
                return _uniqueId.ToString();
            }
        }
    }
}
