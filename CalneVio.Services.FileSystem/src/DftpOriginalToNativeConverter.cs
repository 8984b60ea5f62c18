/*
 * Converts between original paths, which start with a backslash-style device prefix, and
 * device-native paths that start with a forward slash. ConvertTo and ConvertBack invert each other
 * by swapping the prefix and the separator character. The encrypted subclass adds or strips a
 * ".rem" suffix before handing off to the same conversion.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace CalneVio.Services.FileSystem
{
    /// <summary>
    /// This class converts between original source paths and DFTP device native paths.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "While deep, this hierarchy should not be further shallowed, as it improves code readablity and simplicity.")]
    public class DftpOriginalToNativeConverter : IPathFormatConverter
    {
        public virtual string ConvertTo(string originalPath)
        {
            Validate.ParamNotNullOrEmpty(originalPath, "originalPath");
            Validate.AssertIsTrue<ArgumentException>(DftpFileSystem.IsRootedOriginalPath(originalPath));

            StringBuilder dftpPathBuilder = new StringBuilder();
            dftpPathBuilder.Append('/');
            // The original-path prefix is dropped. For example, \\\device\Music\a.mp3 becomes "/"
            // plus Music\a.mp3, and the Replace on the next line then yields /Music/a.mp3.
            dftpPathBuilder.Append(originalPath.Substring("\\\\\\device\\".Length));
            dftpPathBuilder.Replace('\\', '/');
            return dftpPathBuilder.ToString();
        }

        public virtual string ConvertBack(string dftpPath)
        {
            Validate.ParamNotNullOrEmpty(dftpPath, "dftpPath");
            Validate.AssertIsTrue<ArgumentException>(DftpFileSystem.IsRootedDftpNativePath(dftpPath));

            StringBuilder originalPathBuilder = new StringBuilder();
            originalPathBuilder.Append("\\\\\\device\\");
            // Only the leading slash is dropped. /Music/a.mp3 becomes \\\device\ plus Music/a.mp3,
            // and the next line turns it into \\\device\Music\a.mp3.
            originalPathBuilder.Append(dftpPath.Substring("/".Length));
            originalPathBuilder.Replace('/', '\\');
            return originalPathBuilder.ToString();
        }
    }

    /// <summary>
    /// This class converts between original source paths and DFTP device native paths,
    /// for encrypted files.
    /// </summary>
    public class DftpOriginalToNativeEncryptedConverter : DftpOriginalToNativeConverter
    {
        public override string ConvertTo(string originalPath)
        {
            StringBuilder builder = new StringBuilder(originalPath);

            //Add .rem if its not already there...
            if (!originalPath.EndsWith(".rem"))
            {
                // The suffix goes on before the base conversion, so \\\device\a.txt maps to
                // /a.txt.rem; a path already ending in .rem is not given a second suffix.
                builder.Append(".rem");
            }

            return base.ConvertTo(builder.ToString());
        }

        public override string ConvertBack(string dftpPath)
        {
            string nativeEncrypted = dftpPath;
            if (dftpPath.EndsWith(".rem"))
            {
                // The suffix is stripped before the base conversion, so /a.txt.rem returns to
                // \\\device\a.txt; a native path without .rem passes through unchanged.
                nativeEncrypted = dftpPath.Substring(0, dftpPath.Length - ".rem".Length);
            }

            return base.ConvertBack(nativeEncrypted);
        }
    }
}
