/*
 * Opens a URL through the operating system's shell handler. A Win32Exception during launch is
 * logged and rethrown as an ErrorMessageException carrying a display message.
 */
using System.ComponentModel;
using System.Diagnostics;
using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Utility
{
    public static class ProcessExecution
    {
        public static void OpenUrl(string url)
        {
            try
            {
                // UseShellExecute is what lets the system hand a URL to its default handler
                // instead of trying to run it as an executable.
                using var proc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = url,
                        UseShellExecute = true
                    }
                };
                proc.Start();
            }
            catch (Win32Exception e)
            {
                Log.Error($"Something went wrong when launching URL '{url}' with message '{e.Message}'");
                throw new ErrorMessageException(DisplayMessages.ProcessFailedToStart, false);
            }
        }
    }
}
