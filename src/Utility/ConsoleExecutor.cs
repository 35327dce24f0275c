/*
 * Runs an external program and returns its standard output with trailing newline characters
 * removed. ExecuteShell sends a command through cmd.exe /C on Windows and /bin/sh -c elsewhere.
 */
using System.Diagnostics;
using Shared.Debug;

namespace Shared.Utility
{
    public static class ConsoleExecutor
    {
        public static string Execute(string shellExecutor, string arguments)
        {
            var procStartInfo = new ProcessStartInfo(shellExecutor, arguments)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using var proc = new Process
            {
                StartInfo = procStartInfo
            };
            proc.Start();
            // ReadToEnd blocks until the process closes its output. Standard error is not
            // redirected.
            var stdOut = proc.StandardOutput.ReadToEnd();
            // Every trailing newline-set character is trimmed, in any order. On Windows "ok\r\n\n"
            // becomes "ok"; where NewLine is "\n", only '\n' characters are trimmed.
            return stdOut.TrimEnd(System.Environment.NewLine.ToCharArray());
        }

        public static string ExecuteShell(string arguments)
        {
            var shellProgram = "/bin/sh";
            var shellFlag = "-c";
            if (PlatformInformation.DetectOs() == OperatingSystem.Windows)
            {
                shellProgram = "cmd.exe";
                shellFlag = "/C";
            }

            // Example: on Linux, "ls -l" becomes the arguments -c "ls -l" for /bin/sh.
            return Execute(shellProgram, string.Format("{0} \"{1}\"", shellFlag, arguments));
        }
    }
}
