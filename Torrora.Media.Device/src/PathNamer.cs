/*
 * Generates a free variant of a desired file or folder path by inserting _2, _3 and so on before
 * the extension, and recognises names made that way. A path counts as free when it doesn't exist
 * on disk and isn't in the caller's unavailable list. Long names are shortened so the numbered
 * variant stays under the length limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrora.Application.Utilities.Constants;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Device
{
    public class PathNamer : IPathNamer
    {
        public IFullPath GenerateName(IFullPath desiredPath, IEnumerable<IFullPath> unavailablePaths)
        {
            string rawFileName;
            string extension = string.Empty;
            IFolderPath parent = desiredPath.Parent;
            IFilePath filePath = desiredPath as IFilePath;
            if (filePath != null)
            {
                rawFileName = filePath.FileNameWithoutExtension;
                extension = "." + filePath.FileExtension;
            }
            else
            {
                rawFileName = ((IFolderPath)desiredPath).FolderName;
            }
            // The loop tests availability before building each candidate, so a desired path that
            // is already free comes back unchanged. E.g. with song.mp3 taken it tries song_2.mp3,
            // then song_3.mp3. Suffixes run from _2 to _98, and after _98 the last candidate is
            // returned without being checked again.
            int i = 2;
            var fileNameBuilder = new System.Text.StringBuilder(rawFileName.Length + extension.Length);
            while (i < 99 && !IsPathAvailable(desiredPath, unavailablePaths))
            {
                // The builder is rebuilt from the original name each pass, so suffixes replace
                // each other rather than stack (song_3, not song_2_3).
                fileNameBuilder.Length = 0;
                fileNameBuilder.Append(rawFileName);
                fileNameBuilder.Append(extension);
                // For a folder the extension is empty, so the suffix lands at the end of the
                // folder name.
                int charIndex = fileNameBuilder.Length - extension.Length;
                string added = "_" + i.ToString("g");
                if (parent != null)
                {
                    // not being copied to a native file system
                    // so we can't rely on native APIs to help us with buffer allocations or chopping off 
                    // the last character if path too long
                    // so we'll have to do this ourselves.
                    int lengthOfPathToCopy = parent.OriginalPath.Length + 1 + fileNameBuilder.Length + 1;
                    int lengthToBeAdded = added.Length;
                    // With the 253 limit, a 200-character parent and a 50-character file name give
                    // 200+1+50+1 = 252. That is at least 253-2 for "_2", so two characters just
                    // before the extension are cut to make room.
                    bool doesPathExceed = lengthOfPathToCopy >= _maxPathLengthOnDeviceForCopying - lengthToBeAdded;
                    if (doesPathExceed)
                    {

                        fileNameBuilder.Remove(charIndex - lengthToBeAdded, lengthToBeAdded);
                        charIndex -= lengthToBeAdded;
                    }
                }
                fileNameBuilder.Insert(charIndex, added);
                if (parent != null)
                {
                    if (desiredPath is IFolderPath)
                    {
                        desiredPath = parent.Combine<IFolderPath>(fileNameBuilder.ToString());
                    }
                    else
                    {
                        desiredPath = parent.Combine<IFilePath>(fileNameBuilder.ToString());
                    }
                }
                // Every candidate must pass path validation, or an ArgumentException is thrown.
                Validate.AssertIsTrue<System.ArgumentException>(desiredPath.ValidatePath() == PathValidationResult.Valid);
                i++;
            }
            return desiredPath;
        }

        public bool IsPathRenamedFrom(IFilePath actualPath, IFilePath desiredPath)
        {
            if (actualPath.Equals(desiredPath))
            {
                return true;
            }
            // Different parent folders never match, even when the names do.
            if (!actualPath.Parent.Equals(desiredPath.Parent))
            {
                return false;
            }
            string rawFileName = actualPath.FileNameWithoutExtension;
            // The pattern matches an underscore and one or two digits at the end of the name
            // without extension, e.g. "song_12". Extensions are not compared, so song_3.wma in the
            // same folder counts as renamed from song.mp3.
            Match match = _pathWeRenamedPattern.Match(rawFileName);
            if (!match.Success)
            {
                return false;
            }
            string nameWithoutSuffix = rawFileName.Substring(0, match.Index);
            return nameWithoutSuffix.Equals(desiredPath.FileNameWithoutExtension);
        }

        private bool IsPathAvailable(IFullPath filePath, IEnumerable<IFullPath> unavailablePaths)
        {
            return !filePath.Exists && !unavailablePaths.Contains(filePath);
        }

        public PathNamer()
        {
        }

        protected int _maxPathLengthOnDeviceForCopying = 256 - ".$$".Length;
        private readonly Regex _pathWeRenamedPattern = new Regex("_[0-9]?[0-9]$", RegexOptions.Compiled | RegexOptions.ECMAScript);
    }
}
