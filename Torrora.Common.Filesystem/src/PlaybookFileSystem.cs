using System;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Text.RegularExpressions;

using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Specialisation of Win32 file system that knows about playbook shares. perform some operations over file systems.
    /// </summary>
    public class PlaybookFileSystem : Win32FileSystem
    {
        /// <summary>
        /// Prefix of playbook share paths
        /// </summary>
        public static readonly string FileSystemPrefix = "\\\\playbook_";

        /// <summary>
        /// Matches a leading pair of backslashes followed by at least one word character, so
        /// "\\server\share" and "\\playbook_x" both pass while "C:\dir" and a single leading
        /// backslash do not.
        /// </summary>
        private const string Win32VolumeRootPattern = @"^\\\\(\w)+";

        /// <summary>
        /// Default Max path limit
        /// </summary>
        public const int PlaybookFileSystemMaxPathLength = 1024;

        /// <summary>
        /// Win32 Compatible path check
        /// </summary>
        /// <param name="path">
        /// Normalised path
        /// </param>
        public static bool IsRootedWin32CompatiblePath(string path)
        {
            // A null path counts as not rooted rather than throwing, so callers can pass unchecked
            // input.
            if (null == path)
            {
                return false;
            }

            return __regExWin32VolumeRoot.IsMatch(path);
        }

        /// <summary>
        /// Create the playbook share path from a network path
        /// </summary>
        /// <param name="networkPath">
        /// UNC network path
        /// </param>
        public static string CreatePlaybookPath(string networkPath)
        {
            string server, share;
            // Only the share name is kept and the server is dropped, so "\\host\docs" becomes
            // "\\playbook_docs".
            UncPath.CheckIsUncPath(networkPath, out server, out share);

            string playbookSharePath = FileSystemPrefix + share;
            return playbookSharePath;
        }

        /// <summary>
        /// Built once with RegexOptions.Compiled because IsRootedWin32CompatiblePath is called
        /// statically and may run often; it is declared after the method but, being static
        /// readonly, is set before any static member runs.
        /// </summary>
        private static readonly Regex __regExWin32VolumeRoot = 
            new Regex(Win32VolumeRootPattern, RegexOptions.Compiled);

        /// <summary>
        /// ctor to create a PlaybookFileSystem object.
        /// </summary>
        /// <param name="sharePath">
        /// Share path.
        /// </param>
        public PlaybookFileSystem(string sharePath)
            : base(new Win32PathOperations(), new PlaybookPathToWin32PathConverter(sharePath))
        {
        }
 
        /// <summary>
        /// Returns true if the directory has write access, false otherwise. 
        /// </summary>
        /// <param name="directoryPath">
        /// The directory Path.
        /// </param>
        /// <returns>
        /// true if write access is available, otherwise false.
        /// </returns>
        public override bool DirectoryHasWriteAccess(string directoryPath)
        {
            // The playbook path must be converted to a Win32 path before ACLs can be read, and an
            // empty path would fail that conversion.
            Validate.ParamNotNullOrEmpty(directoryPath, "directoryPath");

            // convert path using the PlaybookPath to Win32Path.
            directoryPath = _pathConverter.ConvertTo(directoryPath);

            return HasWriteAccess(directoryPath);
        }

        /// <summary>
        /// Check whether our process has write access to the requested directory
        /// </summary>
        /// <param name="directoryPath">
        /// The folder to test for write access
        /// </param>
        /// <returns></returns>
        private bool HasWriteAccess(string directoryPath)
        {
            bool result = false;

            try
            {
                // We need to test the 'write' capability and then 'deny' capability of the current process
                // Firstly; check we have write access.
                var directorySecurity = Directory.GetAccessControl(directoryPath);
                // Rules are read as SIDs, including inherited ones, so explicit and inherited
                // entries are weighed alike.
                var rules = directorySecurity.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                var currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();

                foreach (FileSystemAccessRule currentRule in rules)
                {
                    // Only rules for the process identity or one of its groups apply.
                    if (!currentRule.IdentityReference.Equals(currentIdentity.User) &&
                        (currentIdentity.Groups == null || !currentIdentity.Groups.Contains(currentRule.IdentityReference)))
                    {
                        continue;
                    }

                    // A rule counts only if it carries both WriteData and the whole Write set; a
                    // rule granting WriteData alone is ignored.
                    if ((currentRule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData &&
                       (currentRule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                    {

                        // A matching deny wins at once and stops the scan, even after earlier
                        // allow rules; with no matching rule at all the result stays false.
                        if (currentRule.AccessControlType == AccessControlType.Deny)
                        {
                            result = false;
                            break;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }
            }
            catch(SecurityException) { return false; }
            catch(UnauthorizedAccessException) { return false; }
            catch(InvalidOperationException) { return false; }
            catch(ArgumentException) { return false; }

            return result;
        }

        /// <summary>
        /// max path limit.
        /// </summary>
        public int MaxPathLimit
        {
            get
            {
                return PlaybookFileSystemMaxPathLength;
            }
        }
    }
}
