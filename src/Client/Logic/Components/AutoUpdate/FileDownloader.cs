/*
 * Downloads one file from a URL into a fixed destination folder using an asynchronous WebClient
 * operation, and reports the result through two events. Download refuses to start while an earlier
 * download is flagged. It creates the folder if needed, builds the file name from the URL path and
 * passes control to the overridable DownloadFile. DownloadProgressChanged cancels oversized
 * transfers. HandleFileCompleted raises OnDownloadCompleted or OnDownloadErrored and is the only
 * place that clears the in-progress flag, so the next Download is accepted only after it has run.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Shared.Debug;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public delegate void FileDownloadCompleted(string filePath);

    public delegate void FileDownloadErrored(Exception exception);

    public class FileDownloader
    {
        private readonly string _downloadDestinationPath;
        /// <summary>
        /// Set by Download and cleared only by HandleFileCompleted; while it is true, further
        /// Download calls are dropped.
        /// </summary>
        private bool _downloading;

        /// <summary>
        /// When true, a failed download also removes the destination folder itself; nothing here
        /// sets it, so it stays false unless a derived class assigns it.
        /// </summary>
        protected bool UsesTemporaryDirs;

        public event FileDownloadCompleted OnDownloadCompleted;
        public event FileDownloadErrored OnDownloadErrored;

        public FileDownloader(string downloadDestinationPath)
        {
            _downloadDestinationPath = downloadDestinationPath;
        }

        /// <summary>
        /// Download calls this only when it has just created the destination folder, never for a
        /// folder that already existed.
        /// </summary>
        public virtual void SetFolderPermission(string path)
        {
            // Left empty. Should be overriden in a platform specific implementation
        }

        protected virtual void DownloadFile(string url, string filePath)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFileCompleted +=
                    (sender, e) => HandleFileCompleted(sender, e, filePath);
                client.DownloadProgressChanged += DownloadProgressChanged;
                client.DownloadFileAsync(new Uri(url), filePath);
            }
        }

        // Limits file sizes to 150Mb
        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var webClient = (WebClient)sender;

            // Checked on every progress report: a 160,000,000-byte file is cancelled on its first
            // report, which then completes with Cancelled set, so the partial file is deleted and
            // OnDownloadErrored is raised.
            if (e.TotalBytesToReceive > 150000000)
            {
                Log.Warn("Update file too large, aborting.");
                webClient.CancelAsync();
            }
        }

        public void Download(string url)
        {
            if (_downloading)
            {
                Log.Warn("New url is ignored while a download is in progress.");
                return;
            }

            var downloadDestinationPath = _downloadDestinationPath;
            var destinationDir = new DirectoryInfo(downloadDestinationPath);
            if (!destinationDir.Exists)
            {
                destinationDir.Create();
                SetFolderPermission(destinationDir.FullName);
            }

            var uri = new Uri(url);
            // Only the last segment of the URL path is used, so a URL whose path is /pkg/setup.msi
            // saves to setup.msi in the destination folder, and any query string is ignored.
            string fileName = uri.LocalPath;
            downloadDestinationPath = Path.Combine(downloadDestinationPath, Path.GetFileName(fileName));
            Log.Info($"Starting downloading package to '{downloadDestinationPath}' from '{url}'.");
            _downloading = true;
            DownloadFile(url, downloadDestinationPath);
        }

        private void DownloadFileNative(string url, string filePath)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFileCompleted +=
                    (sender, e) => HandleFileCompleted(sender, e, filePath);
                client.DownloadFileAsync(new Uri(url), filePath);
            }
        }

        protected void HandleFileCompleted(object sender, AsyncCompletedEventArgs e, string filePath)
        {
            if (e.Error != null || e.Cancelled)
            {
                Log.Error("Error during downloading file. " + e.Error?.Message);
                if (e.Error?.InnerException != null)
                {
                    Log.Warn("File download possibly failed due to: " + e.Error.InnerException.Message);
                }

                try
                {
                    File.Delete(filePath);
                    if (UsesTemporaryDirs)
                    {
                        // Safe deletion - Since user input 'false' will not delete if there are additional files in the directory
                        Directory.Delete(_downloadDestinationPath, false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn($"Failed to delete failed download in {filePath}. {ex.Message}");
                }

                // On cancellation e.Error is null, so subscribers can receive a null exception.
                OnDownloadErrored?.Invoke(e.Error);
            }
            else
            {
                Log.Info($"Download completed, file is in '{filePath}'");
                OnDownloadCompleted?.Invoke(filePath);
            }
            // Cleared after the events run, so a handler that calls Download again from inside
            // either event is still ignored.
            _downloading = false;
        }
    }
}
