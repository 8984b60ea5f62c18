using System;
using System.Text;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Converts playbook paths to win32 equivalent file paths (and vise versa).
    /// </summary>
    /// <remarks>The playbook paths are as used in Asset-System and the inspector.</remarks>
    internal class PlaybookPathToWin32PathConverter : IPathFormatConverter
    {
        #region Fields
        /// <summary>
        /// Only a backslash is searched for, so a converted path that separates with forward
        /// slashes only is treated as having no separator.
        /// </summary>
        private const char _directorySeperatorChar = '\\';
        private readonly string _sharePath;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybookPathToWin32PathConverter" /> class.
        /// </summary>
        /// <param name="sharePath">The share path for the project under questions.</param>
        public PlaybookPathToWin32PathConverter(string sharePath)
        {
            // Not checked for null. A null share path would make ConvertTo return null for a
            // prefix-only path and insert nothing otherwise.
            this._sharePath = sharePath;
        }
        #endregion

        #region IPathFormatConverter Implementation

        /// <summary>
        /// Converts path as input to the equivalent format native to the file system.
        /// </summary>
        /// <param name="path">The input path.</param>
        /// <returns>The converted path, in proper native format.</returns>
        public string ConvertTo(string path)
        {
            // say we are being passed file:////share/30xx/projects/ProductA rev 1/artwork/xcyx/sv3/6.0.3
            if (!path.StartsWith(PlaybookFileSystem.FileSystemPrefix))
            {
                // we are not concerned about this path. It doesn't need translation.
                return path;
            }

            // Only paths that start with the prefix reach this point; all others are returned
            // unchanged.
            StringBuilder replacedPath = new StringBuilder(path);

            // index of path seperator, after the UNC prefix
            int index = path.IndexOf(_directorySeperatorChar, 2);

            // there is no end of the path
            if (index == -1)
            {
                // With no backslash at index 2 or later, the whole input is replaced by the share
                // path, and anything after the prefix is dropped.
                return _sharePath;
            }

            // Kill the uneeded portion of the path now, i.e. file:////share
            // string, and only send the projects part (i.e. /30xx/projects/ProductA rev 1/artwork/xcyx/sv3/6.0.3)
            replacedPath.Remove(0, index);

            // Now insert the actual share path, i.e. \\share\projects string.
            // This gives equivalent UNC path \\share\30xx/projects/ProductA rev 1/artwork/xcyx/sv3/6.0.3
            return replacedPath.Insert(0, _sharePath).ToString();
        }

        /// <summary>
        /// Converts the path from native format, to the internal format.
        /// </summary>
        /// <remarks>In this specific instance, we translate UNC fully qualified paths to our internal
        /// representation like file:////.</remarks>
        /// <param name="path">The input path.</param>
        /// <returns>The path translated to internal format.</returns>
        public string ConvertBack(string path)
        {
            // we need a UNC which is of the form \\share\30xx\projects\ProductA rev 1\artwork\xcyx\sv3\6.0.3
            // UNC paths in Windows typically have at least two slashes, i.e.
            // http://msdn.microsoft.com/en-us/library/ee309712.aspx
            // The auto node generator expects exactly one slash, so we perform the conversion here.
            // An RFC like doc for this format (win32/file namespace) can be found here:
            // http://msdn.microsoft.com/en-us/library/windows/desktop/aa365247%28v=vs.85%29.aspx

            if (!PlaybookFileSystem.IsRootedWin32CompatiblePath(path))
            {
                // Paths that are not rooted win32-compatible paths are returned unchanged, so
                // ConvertBack leaves relative paths alone.
                return path;
            }

            // index of path seperator, after the '///' prefix
            // we don't need the two slashes of the UNC representation.
            int index = path.IndexOf(_directorySeperatorChar, 2) + 1;
            // The +1 keeps the first separator out of the result. When no backslash follows index
            // 2, IndexOf gives -1, so index becomes 0, nothing is removed, and the prefix is put
            // in front of the whole path.
            StringBuilder replacedPath = new StringBuilder(path);

            // Kill the uneeded portion of the path now, i.e. \\share
            // string, and only send the projects part (i.e. 30xx\projects\ProductA rev 1\artwork\xcyx\sv3\6.0.3)
            replacedPath.Remove(0, index);

            // Now insert the required file URI prefix path, i.e. file:////share/30xx/projects/ProductA rev 1/artwork/xcyx/sv3/6.0.3
            return replacedPath.Insert(0, PlaybookFileSystem.FileSystemPrefix).ToString();
        }
        #endregion
    }
}
