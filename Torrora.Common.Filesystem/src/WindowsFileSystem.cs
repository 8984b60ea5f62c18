/*
 * Wraps Windows file metadata and Windows-style path handling. Win32FileSystemInfo turns the
 * native time, size and attribute fields of a file-attribute or find-data record into UTC and
 * local DateTimes, a 64-bit size and FileAttributes. Win32PathOperations splits, combines,
 * validates, normalizes and wildcard-matches paths with '\' as its reported separator. Its
 * GetRootLength scan underlies GetRootPath and GetParentDirectory. Bad input surfaces either as
 * ArgumentException or as InvalidCharacterInPathException, depending on the member. Many public
 * members are virtual, so a subclass can change patterns, separators or invalid characters.
 */
namespace Torrora.Common.Filesystem
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Native;

    using Torrora.Common.Filesystem.Native;

    #endregion

    /// <summary>
    /// Holds one file's timestamps, size and attributes as read from a native Win32 record; the
    /// time properties have private setters, but Size is a writable public field.
    /// </summary>
    public class Win32FileSystemInfo : IFileSystemInfo
    {
        #region Public non-interface members

        /// <summary>
        /// Empty instance: size 0, every timestamp DateTime.MinValue (the same value the converter
        /// returns for an out-of-range file time), and FileAttributes left at zero.
        /// </summary>
        public Win32FileSystemInfo()
        {
            Size = 0;
            this.CreationTime = DateTime.MinValue;
            this.CreationTimeUtc = DateTime.MinValue;
            this.LastWriteTime = DateTime.MinValue;
            this.LastWriteTimeUtc = DateTime.MinValue;
        }

        /// <summary>
        /// Both native record types carry the same five fields, so each constructor only forwards
        /// them to SetProperties.
        /// </summary>
        public Win32FileSystemInfo(Win32FileAttributeData fileAttributeData)
        {
            SetProperties(
                fileAttributeData.ftCreationTime,
                fileAttributeData.ftLastWriteTime,
                fileAttributeData.nFileSizeHigh,
                fileAttributeData.nFileSizeLow,
                fileAttributeData.dwFileAttributes);
        }

        /// <summary>
        /// Same forwarding as the attribute-data constructor, for a record filled in by a directory
        /// search.
        /// </summary>
        public Win32FileSystemInfo(Win32FindData fileFindData)
        {
            SetProperties(
                fileFindData.ftCreationTime,
                fileFindData.ftLastWriteTime,
                fileFindData.nFileSizeHigh,
                fileFindData.nFileSizeLow,
                fileFindData.dwFileAttributes);
        }

        /// <summary>
        /// Byte count built from the high and low 32-bit halves; see SetProperties.
        /// </summary>
        public long Size;

        #endregion

        #region IFileSystemInfo Members

        public DateTime CreationTimeUtc { get; private set; }

        public DateTime CreationTime { get; private set; }

        public DateTime LastWriteTimeUtc { get; private set; }

        public DateTime LastWriteTime { get; private set; }

        #endregion

        public FileAttributes FileAttributes { get; private set; }

        #region Code

        /// <summary>
        /// UTC values are computed first and the local times derived from them with ToLocalTime, so
        /// both pairs describe the same instant.
        /// </summary>
        private void SetProperties(
            Filetime creationTime,
            Filetime lastWriteTime,
            uint fileSizeHigh,
            uint fileSizeLow,
            FileAttributes fileAttributes)
        {
            this.CreationTimeUtc = GetDateTimeFromFileTimeUtc(creationTime);
            this.LastWriteTimeUtc = GetDateTimeFromFileTimeUtc(lastWriteTime);
            this.CreationTime = this.CreationTimeUtc.ToLocalTime();
            this.LastWriteTime = this.LastWriteTimeUtc.ToLocalTime();
            // Shift binds tighter than &, and & tighter than |, so this is (high << 32) | (low &
            // 0xFFFFFFFF); for example, high 1 and low 5 give 4294967301.
            this.Size = (long)fileSizeHigh << 32 | fileSizeLow & 0xFFFFFFFFL;
            this.FileAttributes = fileAttributes;
        }

        /// <summary>
        /// Given a Windows FileTime structure, returns the UTC DateTime.
        /// </summary>
        /// <param name="fileTime"></param>
        /// <returns></returns>
        private DateTime GetDateTimeFromFileTimeUtc(Filetime fileTime)
        {
            // Same high/low assembly as the size: the two halves form the count of 100-nanosecond
            // ticks since 1601 that FromFileTimeUtc expects.
            long fileTimeAsLong = (long)fileTime.dwHighDateTime << 32 | fileTime.dwLowDateTime;
            try
            {
                return DateTime.FromFileTimeUtc(fileTimeAsLong);
            }
            catch (ArgumentOutOfRangeException)
            {
                // FromFileTimeUtc rejects negative counts and counts beyond DateTime.MaxValue;
                // such times come back as MinValue instead of throwing, so callers cannot tell
                // them from the empty default.
                return DateTime.MinValue;
            }
        }

        #endregion
    }

    /// <summary>
    /// Windows path rules for IPathOperations. Only '\' is reported as the separator, but root and
    /// parent computation also accept '/'.
    /// </summary>
    class Win32PathOperations : IPathOperations
    {
        private const char _extensionSeparator = '.';
        private const string _matchAllFilesPattern = "*.*";
        /// <summary>
        /// GetRelativePath reads this field directly, so overriding DirectorySeperatorChar does not
        /// change its behaviour.
        /// </summary>
        private static readonly char _directorySeperatorChar = '\\';
        const char AltDirectorySeparatorChar = '/';

        /// <summary>
        /// The ':' after a drive letter; GetRootLength looks for it at index 1 only.
        /// </summary>
        const char VolumeSeparatorChar = ':';

        // Input checking.
        private const int MaxLongPath = 1024;

        #region IPathOperations Members

        /// <summary>
        /// IsPathMatchesPatterns treats this exact pattern as matching every path without calling
        /// the native matcher.
        /// </summary>
        public virtual string MatchAllPattern
        {
            get
            {
                return _matchAllFilesPattern;
            }
        }

        public virtual char DirectorySeperatorChar
        {
            get
            {
                return _directorySeperatorChar;
            }
        }

        /// <summary>
        /// Returns a list of characters that are invalid to use in files and directory names.
        /// </summary>
        /// <remarks>
        /// At the moment considers the same valid/invalid names as the local file system does.
        /// </remarks>
        /// <returns></returns>
        public virtual IEnumerable<char> GetInvalidPathCharacters()
        {
            // Path.GetInvalidFileNameChars includes '\' and '/', so NormalizePathComponent also
            // turns separators inside a component into '_'.
            return Path.GetInvalidFileNameChars();
        }

        /// <summary>
        /// Length is checked first, so an over-long relative path is OutOfBounds rather than
        /// UnsupportedFormat; only rooted paths of at most 1024 characters are Valid.
        /// </summary>
        public PathValidationResult ValidatePath(string path)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(path, "path");

            if (path.Length > MaxLongPath)
            {
                return PathValidationResult.OutOfBounds;
            }

            if (!IsPathRooted(path))
            {
                return PathValidationResult.UnsupportedFormat;
            }

            return PathValidationResult.Valid;
        }

        public virtual bool IsRelative(string path)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(path, "path");

            return !IsPathRooted(path);
        }

        public virtual bool IsPathRooted(string path)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(path, "path");

            try
            {
                return Path.IsPathRooted(path);
            }
            catch (ArgumentException)
            {
                // Path.IsPathRooted may throw ArgumentException for illegal characters; that is
                // replaced by the filesystem's own exception, without keeping the original as
                // inner exception.
                throw new Torrora.Common.Filesystem.InvalidCharacterInPathException();
            }
        }

        /// <summary>
        /// After the Win32FileSystem helpers run, GetRootLength picks the prefix: for example "C:\"
        /// for "C:\a\b", "C:" for "C:a", "\\server\share" for "\\server\share\x", and an empty
        /// string for a relative path.
        /// </summary>
        public virtual string GetRootPath(string path)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(path, "path");

            path = Win32FileSystem.NormalizeLongPath(path);
            path = Win32FileSystem.RemoveLongPathPrefix(path);
            return path.Substring(0, this.GetRootLength(path));
        }

        public virtual string GetParentDirectory(string path)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(path, "path");

            // Checked before the long-path helpers run; GetRootLength checks the transformed path
            // again.
            CheckInvalidPathChars(path);

            path = Win32FileSystem.NormalizeLongPath(path);
            path = Win32FileSystem.RemoveLongPathPrefix(path);

            // A path that is only a root, or shorter than it after the helpers, has no parent and
            // gives null.
            int rootLength = this.GetRootLength(path);

            if (path.Length > rootLength)
            {
                // Walks back from the end to the last separator past the root. For "C:\a\b" (root
                // length 3) it stops at index 4 and returns "C:\a"; for "C:\a" it reaches index 3
                // and returns "C:\"; a trailing separator, as in "C:\a\", stops at once and
                // returns "C:\a".
                int i = path.Length;
                if (i == rootLength)
                    return null;
                while (i > rootLength && path[--i] != DirectorySeperatorChar && path[i] != AltDirectorySeparatorChar) ;
                return path.Substring(0, i);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive prefix test: fullPath must be strictly longer and begin with
        /// basePath character for character, so "c:\a" is rejected as a base of "C:\a\b". Only '\'
        /// counts as a separator here, not '/'.
        /// </summary>
        public string GetRelativePath(string basePath, string fullPath)
        {
            if (String.IsNullOrEmpty(basePath)) { throw new ArgumentException("basePath"); }
            if (String.IsNullOrEmpty(fullPath)) { throw new ArgumentException("fullPath"); }
            if (basePath.Length >= fullPath.Length) { throw new ArgumentException("base path does not appear in hierarchy of full path"); }

            for (int i = 0; i < basePath.Length; i++)
            {
                if (basePath[i] != fullPath[i])
                {
                    throw new ArgumentException("base path does not appear in hierarchy of full path");
                }
            }

            // When the first character after the base is a separator it is dropped, so "C:\a" and
            // "C:\a\b.txt" give "b.txt". Otherwise the rest is returned as is when the base ends
            // with a separator, so "C:\a\" gives the same result; any other base is rejected.
            if (fullPath[basePath.Length] == _directorySeperatorChar)
            {
                if (fullPath.Length < basePath.Length + 1) { throw new ArgumentException("basePath"); }

                return fullPath.Substring(basePath.Length + 1);
            }

            if (basePath[basePath.Length - 1] != _directorySeperatorChar)
            {
                throw new ArgumentException("base path does not appear in hierarchy of full path");
            }

            return fullPath.Substring(basePath.Length);
        }

        public virtual string GetCombinedPath(string basePath, string relativePath)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(basePath, "basePath");
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(relativePath, "relativePath");

            // Path.Combine lets a rooted second argument replace the base, so a rooted
            // relativePath is refused first; "C:\a" with "b\c.txt" gives "C:\a\b\c.txt".
            if (!IsRelative(relativePath))
            {
                throw new ArgumentException("Invalid relative path");
            }
            
            try
            {
                return System.IO.Path.Combine(basePath, relativePath);
            }
            catch (ArgumentException)
            {
                // Same translation of ArgumentException as in IsPathRooted.
                throw new Torrora.Common.Filesystem.InvalidCharacterInPathException();
            }
        }

        public virtual string GetFileName(string filePath)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(filePath, "filePath");

            return System.IO.Path.GetFileName(filePath);
        }

        public virtual string GetFileName(string fileName, string extension)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(fileName, "filePath");
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(extension, "filePath");

            // Create a string formatted as [filename].[extension].

            string filename;

            // Joins with exactly one '.', whether or not the extension already starts with one:
            // "report" with "txt" or with ".txt" both give "report.txt".
            if (extension[0] == _extensionSeparator)
            {
                filename = fileName + extension;
            }
            else
            {
                filename = fileName + _extensionSeparator + extension;
            }

            return filename;
        }

        /// <summary>
        /// Splits a path into the name without extension and a lower-case extension without its
        /// dot, so "C:\a\Photo.JPG" gives "Photo" and "jpg". A name with no extension, or ending in
        /// '.', gives a null extension, not an empty string.
        /// </summary>
        public virtual void ParseFileName(string filePath, out string fileName, out string fileExtension)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(filePath, "filePath");

            string fileNameWithExtension = GetFileName(filePath);

            fileExtension = this.GetFileExtension(fileNameWithExtension);
            if (!string.IsNullOrEmpty(fileExtension) && fileExtension[0] == _extensionSeparator)
            {
                fileExtension = fileExtension.Remove(0, 1);
            }

            if (fileExtension == string.Empty)
            {
                fileExtension = null;
            }

            if (fileExtension != null)
            {
                fileExtension = fileExtension.ToLowerInvariant();
            }

            fileName = System.IO.Path.GetFileNameWithoutExtension(fileNameWithExtension);
        }

        public virtual string GetFileExtension(string filePath)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(filePath, "filePath");

            return System.IO.Path.GetExtension(filePath);
        }

        public virtual string GetFileNameWithoutExtension(string filePath)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(filePath, "filePath");

            return System.IO.Path.GetFileNameWithoutExtension(filePath);
        }

        /// <summary>
        /// Matches on the file name only. A null or empty pattern, or "*.*", matches anything; an
        /// empty pattern sequence matches nothing. The first matching pattern ends the loop.
        /// </summary>
        public virtual bool IsPathMatchesPatterns(string path, IEnumerable<string> patterns)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(path, "path");

            foreach (string pattern in patterns)
            {
                if (string.IsNullOrEmpty(pattern) || string.CompareOrdinal(pattern, this.MatchAllPattern) == 0 || this.NativePathMatchSpec(this.GetFileName(path), pattern))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if a windows path matches a windows path pattern.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>

        protected virtual bool NativePathMatchSpec(string path, string pattern)
        {
            // Reducing to the file name again leaves a bare name unchanged, so callers may pass
            // either a full path or a name.
            string file = this.GetFileName(path);
            // The wildcard comparison itself is done by NativeMethods.PathMatchSpec on the name
            // and pattern.
            return NativeMethods.PathMatchSpec(file, pattern);
        }

        public string GetExtensionMatchPattern(string extension)
        {
            Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(extension, "extension");

            // Not lower-cased, unlike GetWildcardExtensions: "TXT" gives "*.TXT".
            return "*." + extension;
        }
        
        /// <summary>
        /// Makes a string usable as one file or directory name: trims surrounding white space, then
        /// replaces each invalid file-name character, and a '.' in the first or last position, with
        /// '_'. For example " .hid?en. " becomes "_hid_en_"; an all-blank input becomes the empty
        /// string.
        /// </summary>
        public virtual string NormalizePathComponent(string pathComponent)
        {
            Torrora.Common.Utilities.Validate.ParamNotNull(pathComponent, "pathComponent");

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            pathComponent = pathComponent.Trim();

            System.Collections.Generic.HashSet<char> invalidChars = new System.Collections.Generic.HashSet<char>(this.GetInvalidPathCharacters());
            for (int i = 0; i < pathComponent.Length; i++)
            {
                // && binds tighter than ||, so the position test applies only to '.', while
                // invalid characters are replaced at any position.
                if ((i == 0 || i == pathComponent.Length - 1) && pathComponent[i] == '.' || invalidChars.Contains(pathComponent[i]))
                {
                    builder.Append("_");
                }
                else
                {
                    builder.Append(pathComponent[i]);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// As an iterator, no code runs until enumeration starts: a null sequence is reported on
        /// the first MoveNext, and an empty extension throws only when reached, after earlier
        /// patterns were already yielded. "JPG" yields "*.jpg".
        /// </summary>
        public virtual IEnumerable<string/*extension*/> GetWildcardExtensions(IEnumerable<string> extensions)
        {
            Torrora.Common.Utilities.Validate.ParamNotNull(extensions, "extensions");

            foreach (string extension in extensions)
            {
                Torrora.Common.Utilities.Validate.ParamNotNullOrEmpty(extension, "extension");
                yield return string.Format("*.{0}", extension.ToLowerInvariant());
            }
        }

        #endregion

        #region Code

        /// <summary>
        /// C&P'ed from C# FileIO.Path class. We need local copies of those methods. Unfortunately, they are not available publicly.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        int GetRootLength(string path)
        {
            // Sample root lengths: "\a" gives 1; "\\server\share\x" gives 14, the length of
            // "\\server\share"; "C:\x" gives 3, "C:x" gives 2, and a relative path gives 0.
            CheckInvalidPathChars(path);
            int i = 0;
            int length = path.Length;
            if (length >= 1 && this.IsDirectorySeparator(path[0]))
            {
                i = 1;
                if (length >= 2 && this.IsDirectorySeparator(path[1]))
                {
                    i = 2;
                    // n counts the separators the server-share scan may still pass. The first
                    // separator after the two leading ones brings it to 1 and the scan goes on;
                    // the second brings it to 0 and stops there.
                    int n = 2;
                    while (i < length && (path[i] != DirectorySeperatorChar && path[i] != AltDirectorySeparatorChar || --n > 0)) i++;
                }
            }
            else if (length >= 2 && path[1] == VolumeSeparatorChar)
            {
                i = 2;
                if (length >= 3 && this.IsDirectorySeparator(path[2])) i++;
            }
            return i;
        }

        /// <summary>
        /// Rejects '"', '&lt;', '&gt;', '|' and any control character below 0x20 with
        /// ArgumentException; every other character passes, including '*' and '?'.
        /// </summary>
        private static void CheckInvalidPathChars(string path)
        {
            for (int i = 0; i < path.Length; i++)
            {
                int character = path[i];
                if (((character != 0x22) && (character != 60)) && ((character != 0x3e) && (character != 0x7c)))
                {
                    if (character < 0x20)
                    {
                        throw new ArgumentException("Invalid path character");
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid path character");
                }
            }
        }

        /// <summary>
        /// Accepts both the separator returned by the virtual property and '/'.
        /// </summary>
        private bool IsDirectorySeparator(char c)
        {
            return (c == DirectorySeperatorChar || c == AltDirectorySeparatorChar);
        }

        #endregion
    }
}
