/*
 * Answers device-claim queries about files and processes on the local machine. Every file path
 * first goes through ResolvePath, which expands a leading "~/" to the user profile and each %NAME%
 * token through the environment; the file APIs then query the result. Size returns -1 and the hash
 * returns null for a missing file. Service and registry queries return fixed empty answers, and
 * those methods and the process queries are virtual so platform subclasses can replace them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Shared.Base.Types;
using Shared.Client.DeviceClaims.Interfaces;
using Shared.Debug;

namespace Shared.Client.DeviceClaims.Implementations
{
    public class DefaultOnDemandClaimProvider : IOnDemandClaimProvider
    {
        private static string ResolveEnvironmentVariable(Match match)
        {
            // Per the MatchEvaluator delegate documentation, the 
            // returned string is not rescanned for additional
            // matches even if it contains patterns that match the
            // regular expression pattern. As a result, a call to 
            // ResolvePath does not re-scan the new
            // string that it returns.
            return Environment.ExpandEnvironmentVariables(match.Value);
        }

        /// <summary>
        /// Example: "~/logs/a.txt" becomes the profile folder followed by "/logs/a.txt", since
        /// Substring(1) keeps the slash; then each %NAME% token is expanded, and a name with no
        /// matching variable is left as written.
        /// </summary>
        private string ResolvePath(string path)
        {
            const string HOMEPREFIX = "~/";
            if (path.StartsWith(HOMEPREFIX, StringComparison.InvariantCulture) && path.Length >= 1)
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1);
            }

            // Names may hold only letters, digits, underscores and spaces, so a token such as
            // %A(B)% is not expanded.
            const string PATTERN = @"(%[a-zA-Z0-9_ ]+%)";
            var regex = new Regex(PATTERN);
            return regex.Replace(path, ResolveEnvironmentVariable);
        }

        private FileInfo ResolvedFileInfo(string filePath)
        {
            return new FileInfo(ResolvePath(filePath));
        }

        public long FileSize(string filePath)
        {
            var info = ResolvedFileInfo(filePath);

            // -1 marks a missing file, which keeps it apart from an existing zero-length file.
            if (!info.Exists) return -1;

            return info.Length;
        }

        public bool FileExists(string filePath)
        {
            return ResolvedFileInfo(filePath).Exists;
        }

        /// <summary>
        /// Unlike FileSize, no existence check is made here, so a missing file yields whatever
        /// FileInfo reports for it.
        /// </summary>
        public DateTime FileCreated(string filePath)
        {
            return ResolvedFileInfo(filePath).CreationTimeUtc;
        }

        public DateTime FileUpdated(string filePath)
        {
            return ResolvedFileInfo(filePath).LastWriteTimeUtc;
        }

        public string FileVersion(string filePath)
        {
            var resolvedPath = ResolvePath(filePath);
            // Unlike the FileInfo queries, this reads the file's version resource directly, so a
            // missing file makes GetVersionInfo throw.
            var versionInfo = FileVersionInfo.GetVersionInfo(resolvedPath);
            var version = new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart,
                versionInfo.FileBuildPart, versionInfo.FilePrivatePart);

            return version.ToString();
        }

        public string FileSHA512(string filePath)
        {
            // A missing file returns null instead of throwing from OpenRead.
            if (!FileExists(filePath)) return null;
            using (var sha = new SHA512Managed())
            {
                using (var stream = File.OpenRead(ResolvePath(filePath)))
                {
                    var checksum = sha.ComputeHash(stream);
                    // The 64-byte hash becomes 128 lowercase hex characters with the separating
                    // dashes removed.
                    return BitConverter.ToString(checksum).Replace("-", string.Empty).ToLower();
                }
            }
        }

        /// <summary>
        /// Builds the full process list on each call and checks for the name among it.
        /// </summary>
        public virtual bool ProcessRunning(string processName)
        {
            return ProcessList().Contains(processName);
        }

        public virtual ComparableList ProcessList()
        {
            return new ComparableList(Process.GetProcesses()
                .Select(p =>
                {
                    // Reading ProcessName can throw, for example for a process that has already
                    // exited; such entries become null and are dropped below.
                    try
                    {
                        return p.ProcessName;
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(p => p != null).ToList());
        }

        /// <summary>
        /// The base provider reports no services; a subclass overrides this together with
        /// ServiceList.
        /// </summary>
        public virtual bool ServiceRunning(string serviceName)
        {
            return false;
        }

        public virtual ComparableList ServiceList()
        {
            return new ComparableList(new List<string>());
        }

        /// <summary>
        /// The base provider reports no registry; RegQuery likewise returns null.
        /// </summary>
        public virtual bool RegExists(string path)
        {
            return false;
        }

        public virtual string RegQuery(string path)
        {
            return null;
        }
    }
}
