/*
 * Holds a folder and a fixed list of its image files, copied once at construction. The
 * one-argument constructor fills the list by asking ImageScanner for the folder's files with its
 * standard extensions. The two-argument form accepts any sequence the caller supplies. FullName is
 * the folder's OriginalPath captured at construction.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Media.Images.Utilities;
namespace Torrora.Media.Images.Model
{
    /// <summary>
    /// A model class to represent image folder
    /// </summary>
	public class ImageDirectory
    {
        private string _fullName;
        private IFolderPath _folder;
        private IList<IFilePath> _files;

        /// <summary>
        /// Constructor which scan for files on the
        /// specified folder by default
        /// </summary>
        public ImageDirectory( IFolderPath folder )
            : this( folder, ImageScanner.GetImageFiles( folder, ImageScanner.FILE_EXTENSIONS ) )
        {
        }

        /// <summary>
        /// Copies the files into a private list, so later changes to the caller's sequence do not
        /// change GetImageCount; an empty sequence gives a count of zero.
        /// </summary>
        public ImageDirectory( IFolderPath folder, IEnumerable< IFilePath > files )
        {
            if ( folder == null )
                throw new ArgumentNullException( "folder" ) ;

            // The folder's path is passed as the exception message, so the folder whose file list
            // was missing can be identified.
            if ( files == null )
                throw new ArgumentNullException( "files", folder.OriginalPath ) ;

            this._fullName = folder.OriginalPath;
            this._folder = folder;

            // get subfiles
            this._files = new List<IFilePath>();

            foreach (IFilePath file in files)
            {
                this._files.Add(file);
            }
        }

        /// <summary>
        /// Full name of folder
        /// </summary>
        public string FullName
        {
            get
            {
                return this._fullName;
            }
        }

        public int GetImageCount()
        {
            if (this._files == null)
            {
                return 0;
            }
            return this._files.Count;
        }

        public IFolderPath Folder
        {
            get
            {
                return this._folder;
            }
        }
    }
}
