using System;
using System.IO;
using System.Linq;

namespace Shared.Tests
{
    /// <summary>
    /// The system's URL opener (xdg-open) as a script that notes each URL it is given. It is put
    /// first on PATH once for the whole run, so that tests running at the same time share it.
    /// </summary>
    public static class RecordingUrlOpener
    {
        private static readonly object Lock = new object();
        private static string _record;

        public static void Install()
        {
            lock (Lock)
            {
                if (_record != null)
                {
                    return;
                }

                var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "url-opener-" + Guid.NewGuid().ToString("N"))).FullName;
                var opener = Path.Combine(folder, "xdg-open");
                File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" >> '{Path.Combine(folder, "opened")}'\n");
                File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserExecute);
                Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
                _record = Path.Combine(folder, "opened");
            }
        }

        /// <summary>
        /// The URLs opened since Install that contain the text.
        /// </summary>
        public static string[] Opened(string containing)
        {
            return File.Exists(_record) ? File.ReadAllLines(_record).Where(url => url.Contains(containing)).ToArray() : new string[0];
        }
    }
}
