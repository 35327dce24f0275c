/*
 * Recursive filesystem helpers. CopyFiles mirrors a directory tree and overwrites existing files.
 * RemoveFilesInFolder empties a folder but keeps it, and RemoveFolder empties a folder and then
 * deletes it. Each per-item delete failure is logged and turns the returned result false rather
 * than stopping the run.
 */
using System;
using System.IO;
using Shared.Debug;

namespace Shared.Utility
{
    public static class Filesystem
    {
        public static void CopyFiles(string sourceDir, string targetDir)
        {
            // Creates the target and any missing parents; an existing target is left as is.
            Directory.CreateDirectory(targetDir);
            foreach (var file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);

            foreach (var directory in Directory.GetDirectories(sourceDir))
            {
                var dirName = Path.GetFileName(directory);
                // Subdirectories whose name comes back empty are skipped.
                if (string.IsNullOrEmpty(dirName))
                    continue;

                CopyFiles(directory, Path.Combine(targetDir, dirName));
            }
        }

        public static bool RemoveFilesInFolder(string folderName)
        {
            var folder = new DirectoryInfo(folderName);
            return RemoveFilesInFolder(folder);
        }
        
        private static bool RemoveFilesInFolder(DirectoryInfo dirInfo)
        {
            // A missing folder reports false without touching anything.
            if (!dirInfo.Exists)
                return false;

            var result = true;

            var files = dirInfo.GetFiles();
            foreach (var file in files)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception e)
                {
                    result = false;
                    Log.Warn($"Could not remove file {file.Name} with reason {e.Message}");
                }
            }

            var dirs = dirInfo.GetDirectories();
            foreach (var directory in dirs)
            {
                // Once result is false, the short circuit skips emptying the remaining
                // directories, though the plain Delete below still runs.
                result = result && RemoveFilesInFolder(directory);
                try
                {
                    // This Delete is non-recursive, so it only succeeds on a directory that is
                    // already empty.
                    directory.Delete();
                }
                catch (Exception e)
                {
                    result = false;
                    Log.Warn($"Could not remove directory {directory.Name} with reason {e.Message}");
                }
            }

            return result;
        }

        public static bool RemoveFolder(string folderName)
        {
            var folder = new DirectoryInfo(folderName);
            // For a missing folder this returns false, and the Delete below then throws and is
            // logged, so the result stays false.
            var result = RemoveFilesInFolder(folder);

            try
            {
                // The recursive delete removes whatever the emptying pass left behind.
                folder.Delete(true);
            }
            catch (Exception e)
            {
                result = false;
                Log.Warn($"Could not remove target directory {folder.Name} with reason {e.Message}");
            }

            return result;
        }
    }
}
