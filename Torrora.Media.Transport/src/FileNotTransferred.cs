/*
 * Base for records of files left out of a transfer, identified by a title and optionally a file
 * path. The title must be non-null, and the path is checked only when the title is empty, so
 * FriendlyName can fall back to it. Equality and hashing use the title alone.
 */
using System;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Transport
{
    public abstract class FileNotTransferred
    {
        private readonly IFilePath _filePath;
        private readonly string _title;

        protected FileNotTransferred(string fileTitle, IFilePath filePath)
        {
            Validate.ParamNotNull(fileTitle, "fileTitle");
            if (String.IsNullOrEmpty(fileTitle))
            {
                Validate.ParamNotNull(filePath, "fileTitle|filePath");
            }

            _title = fileTitle;
            _filePath = filePath;
        }

        public string Title
        {
            get { return _title; }
        }

        public IFilePath FilePath
        {
            get { return _filePath; }
        }

        public string FriendlyName
        {
            get
            {
                if (!String.IsNullOrEmpty(_title))
                {
                    return _title;
                }

                return _filePath.OriginalPath;
            }
        }

        public override string ToString()
        {
            // Without a path the text ends in empty parentheses, for example a title Song gives
            // Song ().
            return _title + " (" + (FilePath != null ? FilePath.OriginalPath : string.Empty) + ")";
        }

        public override bool Equals(Object obj)
        {
            var theOther = obj as FileNotTransferred;
            if (theOther == null)
            {
                return false;
            }

            // Two records with equal titles are equal whatever their paths, and subclasses such as
            // SyncErrorFile add nothing to this comparison.
            return _title.Equals(theOther.Title);
        }

        public override int GetHashCode() { return _title.GetHashCode(); }
    }
}
