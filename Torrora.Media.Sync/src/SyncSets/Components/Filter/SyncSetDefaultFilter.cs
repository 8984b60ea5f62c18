using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;
using Torrora.Media.Sync.SyncSets.Exceptions;

namespace Torrora.Media.Sync.SyncSets.Components.Filter
{
    /// <summary>
    /// The default filter that simply returns and yeilds the item regardless of it's location and 
    /// ordering.
    /// </summary>
    public sealed class SyncSetDefaultFilter<T> : ISyncSetFilter<T> where T:IMediaItem
    {
        private ISyncSetContext _context;

        /// <summary>
        /// Instantiates a new instance of the <see cref="SyncSetDefaultFilter{T}"/> class with the 
        /// specified folder information.
        /// </summary>
      /// <param name="context">The context information required to evaluate the default filter, certain scenarios will require multiple bits of information.</param>
        public SyncSetDefaultFilter(ISyncSetContext context)
        {
            Validate.ParamNotNull(context, "context");
            Validate.AssertNotNull(context.AssignedPaths);
            Validate.AssertNotNull(context.RootFolders);
            _context = context;
        }

        /// <summary>
        /// Get's an enumerable collection of matches for a media item when
        /// adding the item.
        /// </summary>
        /// <param name="item">The media item to be added for filtering purposes.</param>
        /// <returns>An enumerable collection of media items.</returns>
        /// <exception cref="SyncSetInvalidPathException">
        /// Thrown when the item specified contains an invalid destination path. 
        /// The assigned path does not resolves to any of the specified <see cref="ISyncSetContext.RootFolders"/>.
        /// </exception>
        public IEnumerable<T> ApplyOnAddition(T item)
        {
          // An item whose destination lies outside every root folder throws here.
          ValidateItem(item);
          yield return item;
        }

        /// <summary>
        /// Get's an enumerable collection of matches for a media item when
        /// removing the item.
        /// </summary>
        /// <param name="item">The media item to be added for filtering purposes.</param>
        /// <returns>An enumerable collection of media items.</returns>
        /// <exception cref="SyncSetInvalidPathException">
        /// Thrown when the item specified contains an invalid destination path. 
        /// The assigned path does not resolves to any of the specified <see cref="ISyncSetContext.RootFolders"/>.
        /// </exception>
        public IEnumerable<T> ApplyOnRemoval(T item)
        {
          ValidateItem(item);
          // The check runs only when enumeration starts, because of yield.
          yield return item;
        }

        /// <summary>
        /// Resets the filter to its original state clearing all collected data.
        /// </summary>
        public void Reset()
        {

        }

        /// <summary>
        /// Clones the filter including all intermediate state.
        /// </summary>
        /// <returns>A deep copy/clone of the filter.</returns>
        public ISyncSetFilter<T> Clone()
        {
          // This filter holds no per-item state, so a full clone and an empty copy are the same.
          return new SyncSetDefaultFilter<T>(this._context);
        }

        /// <summary>
        /// Clones the filter without any intermediate state.
        /// </summary>
        /// <returns>A pristine filter like newly instantiated.</returns>
        public ISyncSetFilter<T> GetEmptyCopy()
        {
          return new SyncSetDefaultFilter<T>(this._context);
        }

        private void ValidateItem(IMediaItem item)
        {
          IFullPath assignedPath = _context.AssignedPaths.GetAssignedPathForMediaItem(item);

          if (!IsDestinationPathSupported(assignedPath))
          {
            throw new SyncSetInvalidPathException("not a child path of a root folder");
          }
        }

        private bool IsDestinationPathSupported(IFullPath assignedPath)
        {
          foreach (IFolderPath rootFolderPath in this._context.RootFolders)
          {
            // At least one root folder must be an ancestor of the destination path.
            if (FolderPath.IsAncestor(assignedPath, rootFolderPath))
            {
              return true;
            }
          }

          return false;
        }
    }
}
