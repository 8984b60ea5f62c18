/*
 * Builds one node of a folder tree: a folder, the image files that belong to it, and child nodes
 * for its subfolders. A node starts empty or with an initial file list. Only code inside the
 * assembly can grow it, through the internal AddFile and AddSubDirectoryNode methods. Outside
 * callers can only read the folder, the file count and the children.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Images.Model
{
    /// <summary>
    /// A model class to represent image folder
    /// </summary>
    public class ImageDirectoryNode
    {
        private string _fullName;
        private IFolderPath _folder;
        private IList<IFilePath> _files;
        private IList<ImageDirectoryNode> _subNodes;

        /// <summary>
        /// Constructor which creates an empty node
        /// for the specified folder
        /// </summary>
        public ImageDirectoryNode( IFolderPath folder )
        {
            if ( folder == null )
                throw new ArgumentNullException( "folder" ) ;

            this._fullName = folder.OriginalPath;
            this._folder = folder;

            // get subfiles
            this._files = new List<IFilePath>();

            this._subNodes = new List<ImageDirectoryNode>();
        }

        /// <summary>
        /// Chains to the one-argument constructor first, so the lists exist before any file is
        /// added. A null files sequence throws NullReferenceException from the foreach, not
        /// ArgumentNullException.
        /// </summary>
        public ImageDirectoryNode( IFolderPath folder, IEnumerable< IFilePath > files )
            : this( folder )
        {
            // get subfiles
            foreach ( IFilePath file in files )
            {
                this._files.Add( file );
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
            if ( this._files == null )
                return 0;

            return this._files.Count;
        }

        public IFolderPath Folder
        {
            get
            {
                return this._folder;
            }
        }

        internal void AddSubDirectoryNode( ImageDirectoryNode subnode )
        {
            this._subNodes.Add( subnode );
        }

        internal void AddFile( IFilePath imageFile )
        {
            this._files.Add( imageFile );
        }

        /// <summary>
        /// Yields the children one at a time, in the order they were added. Callers get no
        /// reference to the underlying list, so they cannot cast it back and add or remove nodes.
        /// </summary>
        public IEnumerable< ImageDirectoryNode > SubNodes
        {
            get
            {
                foreach ( ImageDirectoryNode subnode in this._subNodes )
                {
                    yield return subnode;
                }
            }
        }
    }
}
