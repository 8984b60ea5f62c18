using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using CalneVio.Common.Converters;

namespace CalneVio.Common.Models
{
    /// <summary>
    /// Represents a navigation path.
    /// </summary>
    public class PathNavigationItem : INavigationItem
    {
        /// <summary>
        /// Null until the four-argument constructor, PreInitialize or the first HasChildren read
        /// sets it. After that the value is cached and never refreshed, even if folders are added
        /// or removed later.
        /// </summary>
        private bool? _hasChildren;

        /// <summary>
        /// Instantiate a new PathNavigationItem object from a path and a command.
        /// </summary>
        /// <param name="folderPath">The data folder being represented.</param>
        /// <param name="navigationCommand">The command to execute when this navigation item is selected.</param>
        /// <param name="contentConverter">The converter that converts the wrapped object for content.</param>
        public PathNavigationItem(IFolderPath folderPath, ICommand navigationCommand, IValueConverter contentConverter)
        {
            Validate.ParamNotNull(folderPath, "path");
            Validate.ParamNotNull(navigationCommand, "navigationCommand");
            FolderPath = folderPath;
            NavigationCommand = navigationCommand;
            // Computed once, so folderPath.RootFolderPath must be non-null when the item is built.
            RootPath = folderPath.RootFolderPath.ToString();
            // Not validated like the other arguments; ToString calls it, so a null converter only
            // fails there.
            ContentConverter = contentConverter;
        }

        /// <summary>
        /// Instantiate a new PathNavigationItem object from a path and a command.
        /// </summary>
        /// <param name="parentFolder">The data folder being represented.</param>
        /// <param name="navigationCommand">The command to execute when this navigation item is selected.</param>
        /// <param name="contentConverter">The converter that converts the wrapped object for content.</param>
        /// <param name="hasChildren">Indicates whether this PathNavigationItem has child directories.</param>
        public PathNavigationItem(IFolderPath parentFolder, ICommand navigationCommand, IValueConverter contentConverter, bool hasChildren)
            : this(parentFolder, navigationCommand, contentConverter)
        {
            _hasChildren = hasChildren;
        }

        /// <summary>
        /// Peform any pre-initialization of properties that will not be done automatically by XAML data
        /// bindings. In this case, we use this to cache information it may not be possible to compute in
        /// the UI thread because the file system call could block while the URI handler is getting the
        /// path from the server.
        /// </summary>
        public void PreInitialize()
        {
            // Enumerates the children and reads their attributes, so it blocks on the file system.
            // Calling it overwrites any value given to the constructor.
            _hasChildren = Children.Any();
        }

        /// <summary>
        /// The relative path for display in the navigation control.
        /// </summary>
        public object Content
        {
            // Ordinal comparison. The root item shows its full root path and every other item
            // shows only its folder name.
            get { return string.CompareOrdinal(RootPath, FolderPath.OriginalPath) == 0 ? RootPath : FolderPath.FolderName; }
        }

        /// <summary>
        /// The path that this navigator is wrapping.
        /// </summary>
        public IFolderPath FolderPath { get; private set; }

        /// <summary>
        /// The converter used to convert the wrapped object for display in the UI.
        /// </summary>
        public IValueConverter ContentConverter { get; private set; }

        /// <summary>
        /// The command to execute when this navigation items is selected.
        /// </summary>
        public ICommand NavigationCommand { get; private set; }

        /// <summary>
        /// The parent navigator for this navigation item. May be null if this item is the root.
        /// </summary>
        public INavigationItem Parent
        {
            get
            {
                var parentFolderPath = FolderPath.Parent;

                if (parentFolderPath != null)
                {
                    try
                    {
                        // A parent always contains this folder, so it is built with hasChildren
                        // true and its HasChildren never touches the file system. Each read of
                        // Parent returns a new instance.
                        return new PathNavigationItem(parentFolderPath, NavigationCommand, ContentConverter, true);
                    }
                    catch (DriveNotReadyException)
                    {
                        // skip
                    }
                }
                // Reached at the top of the path or when the drive is not ready, which ends the
                // walk in PathToItem.
                return null;
            }
        }

        /// <summary>
        /// Enumerable of all child navigation items.
        /// </summary>
        public IEnumerable<INavigationItem> Children
        {
            get
            {
                // Starts empty so that an IOException below yields no children instead of
                // propagating.
                IList<IFolderPath> folders = new List<IFolderPath>();

                try
                {
                    if (FolderPath.IsFolderExists)
                    {
                        // ToList forces the listing and every attribute read to happen inside the
                        // try. C# does not allow yield inside a try that has a catch, so the
                        // filter cannot run lazily in the loop below. Hidden folders are excluded.
                        folders = FolderPath.GetChildFolders().Where(subFolderPath =>
                                                                     !((subFolderPath.GetPathAttributes() & FileAttributes.Hidden) == FileAttributes.Hidden)).ToList();
                    }
                }
                catch (IOException)
                {
                    // ignore - disable the in folders chevron
                }

                foreach (var folderPath in folders)
                {
                    // Children get the three-argument constructor, so their HasChildren stays
                    // lazy. Each enumeration of Children queries the file system again.
                    yield return new PathNavigationItem(folderPath, NavigationCommand, ContentConverter);
                }
            }
        }

        /// <summary>
        /// Whether or not this item has children. If this property is accessed from the UI
        /// and the _hasChildren value hasn't been initialized, the UI will hang until the
        /// file system returns. It can take forever when the file system path is being provided
        /// by a URI handler and the server is waiting on a slow sync operation to complete.
        /// To prevent this, we require the HasChildren flag to be set either directly in the constructor
        /// or to be set in the PreInitialize method, which can be done once the object on a background thread.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                if (!_hasChildren.HasValue)
                {
                    // Lazy fallback that blocks the calling thread on the file system.
                    _hasChildren = Children.Any();
                }
                return _hasChildren.Value;
            }
        }

        /// <summary>
        /// Enumerates the trail from this navigation item up to the root navigation item.
        /// </summary>
        public IEnumerable<INavigationItem> PathToItem
        {
            get
            {
                // The walk goes upward through Parent. Popping the stack yields the root first and
                // this item last.
                var rootTrail = new Stack<INavigationItem>();
                INavigationItem currentItem = this;

                while (currentItem != null)
                {
                    rootTrail.Push(currentItem);
                    currentItem = currentItem.Parent;
                }

                while (rootTrail.Count > 0)
                {
                    yield return rootTrail.Pop();
                }
            }
        }

        private string RootPath { get; set; }

        public override string ToString()
        {
            // BreadcrumbInfo.Text is passed as the converter parameter. A null or non-string
            // result becomes an empty string.
            return (ContentConverter.Convert(this, null, BreadcrumbInfo.Text,
                                             Thread.CurrentThread.CurrentUICulture) as string) ?? string.Empty;
        }
    }
}
