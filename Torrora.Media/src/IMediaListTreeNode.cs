/*
 * Media item that forms a tree of lists: child lists can be added and removed, the parent and a
 * flattened sequence of child lists read, and item changes observed through an event.
 */
using System;
using System.Collections.Generic;

namespace Torrora.Media
{
    public interface IMediaListTreeNode : IMediaItem
    {
        IEnumerable<IMediaListTreeNode> ChildLists { get; }
        void AddChildList(IMediaListTreeNode child);
        void RemoveChildList(IMediaListTreeNode child);
        IMediaListTreeNode ParentList { get; }
        IEnumerable<IMediaListTreeNode> FlattenedChildLists { get; }
        event EventHandler NodeItemsChanged;
    }
}
