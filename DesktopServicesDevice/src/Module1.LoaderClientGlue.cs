/*
 * Glue routines that let the loader client's native structures be built, walked and torn down from
 * managed code by reading and writing fields at fixed byte offsets. The largest group manages an
 * ordered tree keyed by LoaderRpcClient pointers, where each value holds a wide-string record. In
 * that tree, a head node stored at tree offset 24 is both the end marker and the holder of the
 * root and edge links. Lookup, iterator stepping and teardown stop at any node whose flag byte at
 * offset 45 is non-zero. Other routines convert ANSI text into a wide buffer with a 128-character
 * inline area, fill option structures with starting values, and forward password requests and
 * presenter events to managed handlers only when one is attached.
 */
using System.Runtime.InteropServices;
using System.Security;
using CalneVio.Services.Device;
using CalneVio.Services.Device.AppLoader;

internal partial class Module1
{
    /// <summary>
    /// Sets the byte at offset 12 of the model to 1 and always reports success; DisableFlag below
    /// clears the same byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool EnableFlag(LoaderClientModel* model)
    {
        *((sbyte*)model + 12) = 1;
        return true;
    }

    internal static unsafe void DisableFlag(LoaderClientModel* model)
    {
        *((sbyte*)model + 12) = 0;
    }

    /// <summary>
    /// Stores the presenter pointer in the first field and clears the byte at offset 4, then
    /// returns the same helper so the call can be chained after allocation.
    /// </summary>
    internal static unsafe ProgressWindowHelper* InitProgressHelper(ProgressWindowHelper* helper, LoaderPresenter* pPresenter)
    {
        *(LoaderPresenter**)helper = pPresenter;
        *((sbyte*)helper + 4) = 0;
        return helper;
    }

    internal static unsafe void ReleaseProgressHelper(ProgressWindowHelper* helper)
    {
        DestroyProgressHelper(helper);
    }

    /// <summary>
    /// Only the base part is initialized; the manager pointer is returned unchanged so callers can
    /// use it as a constructed object.
    /// </summary>
    internal static unsafe LoaderPasswordCacheManager* InitPasswordCacheManager(LoaderPasswordCacheManager* manager)
    {
        InitPasswordCacheBase((PasswordCacheBase*)manager);
        return manager;
    }

    /// <summary>
    /// The cache is handed to DestroyTree as an ordered tree, so clearing the cache frees every
    /// entry the tree holds.
    /// </summary>
    internal static unsafe void ClearPasswordCache(PasswordCacheBase* cache)
    {
        DestroyTree((OrderedTree*)cache);
    }

    internal static unsafe void ClearPasswordCacheManager(LoaderPasswordCacheManager* manager)
    {
        ClearPasswordCache((PasswordCacheBase*)manager);
    }

    /// <summary>
    /// Forwards to the nine-argument overload, passing zero for the password type and for the three
    /// extra values between it and the attempt counts.
    /// </summary>
    internal static unsafe void PromptForPassword(LoaderClientModel* model, LoaderRpcClient* pRpcClient, int nMaxAttempts, int nTriesLeft, PasswordBuffer* rwcsPassword)
    {
        PromptForPassword(model, pRpcClient, 0, 0u, 0, 0u, nMaxAttempts, nTriesLeft, rwcsPassword);
    }

    /// <summary>
    /// Same as the overload above, but the caller's password type is passed through and the three
    /// extra values stay zero.
    /// </summary>
    internal static unsafe void PromptForPassword(LoaderClientModel* model, LoaderRpcClient* pRpcClient, int passwordType, int nMaxAttempts, int nTriesLeft, PasswordBuffer* rwcsPassword)
    {
        PromptForPassword(model, pRpcClient, passwordType, 0u, 0, 0u, nMaxAttempts, nTriesLeft, rwcsPassword);
    }

    /// <summary>
    /// Bounds-checks the position against GetElementCount, then indexes the data pointer stored at
    /// offset 12 with a stride of 28 bytes per string record; for example, position 2 lands 56
    /// bytes past the start.
    /// </summary>
    internal static unsafe StdWString* GetElementAt(ElementVector* vector, uint position)
    {
        // A position equal to the count is rejected as well, so an empty vector rejects every
        // index.
        if (position >= GetElementCount(vector))
        {
            _invalid_parameter_noinfo();
        }
        return (StdWString*)(*(byte**)((byte*)vector + 12) + position * 28u);
    }

    internal static unsafe ComPointer* InitComPointer(ComPointer* pointer, IUnknown* lp)
    {
        InitComPointerBase((ComPointerBase*)pointer, lp);
        return pointer;
    }

    /// <summary>
    /// Builds an iterator at the head node itself, which marks the end of the tree rather than an
    /// element.
    /// </summary>
    internal static unsafe OrderedTree.iterator* MakeIterator(OrderedTree* tree, OrderedTree.iterator* result)
    {
        InitIteratorAt(result, *(TreeNodeBase._Node**)((byte*)tree + 24), tree);
        return result;
    }

    internal static unsafe NodeEntry* DereferenceIterator(OrderedTree.iterator* iterator)
    {
        return GetIteratorValue(iterator);
    }

    /// <summary>
    /// Inverts IteratorsEqual, so the same validity and same-container checks run first.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsNotEqual(OrderedTree.const_iterator* iterator, OrderedTree.const_iterator* right)
    {
        return !IteratorsEqual(iterator, right);
    }

    /// <summary>
    /// The string pointer is aimed at the inline buffer at offset 4 before conversion;
    /// AssignWideFromAnsi and EnsureWideBuffer compare against that address to tell inline storage
    /// from heap storage.
    /// </summary>
    internal static unsafe WideStringBuffer* InitConvertedString(WideStringBuffer* buffer, sbyte* psz)
    {
        *(ushort**)buffer = (ushort*)((byte*)buffer + 4);
        // The code page comes from GetRevisionCode, so the conversion result depends on what that
        // call returns.
        AssignWideFromAnsi(buffer, psz, GetRevisionCode());
        return buffer;
    }

    internal static unsafe void FreeConvertedString(WideStringBuffer* buffer)
    {
        // Passes the inline buffer address so FreeWideBuffer frees only a heap block and leaves
        // the inline area alone.
        FreeWideBuffer(*(ushort**)buffer, (ushort*)((byte*)buffer + 4), 128);
    }

    internal static unsafe ushort* GetStringPointer(WideStringBuffer* buffer)
    {
        return *(ushort**)buffer;
    }

    internal static unsafe void ClearNodeValue(NodeEntry* entry)
    {
        // The wide-string record sits 4 bytes into the entry, after the key pointer; only the
        // record is destroyed, because the key pointer needs no cleanup here.
        DestroyRecord((StdWString*)((byte*)entry + 4));
    }

    /// <summary>
    /// These four routines only forward through casts, each to the next layer's destructor, ending
    /// at DestroyNodeAllocatorCore.
    /// </summary>
    internal static unsafe void DestroyAllocatorRoot(AllocatorRoot* allocator)
    {
        DestroyAllocatorMid((AllocatorMid*)allocator);
    }

    internal static unsafe void DestroyAllocatorMid(AllocatorMid* allocator)
    {
        DestroyAllocatorBase((TreeNodeBase*)allocator);
    }

    internal static unsafe void DestroyAllocatorBase(TreeNodeBase* allocator)
    {
        DestroyNodeAllocatorBase((AllocatorBase*)allocator);
    }

    internal static unsafe void DestroyNodeAllocatorBase(AllocatorBase* allocator)
    {
        DestroyNodeAllocatorCore((NodeAllocatorBase*)allocator);
    }

    /// <summary>
    /// Node layout used throughout: left link at 0, parent at 4, right at 8, the entry at 12, and
    /// flag bytes at 44 and 45.
    /// </summary>
    internal static unsafe sbyte* GetNodeIsNilFlag(TreeNodeBase._Node* node)
    {
        return (sbyte*)node + 44;
    }

    /// <summary>
    /// The byte at offset 45 is set to 1 on the head node by InitTreeContainer, and the tree walks
    /// treat any non-zero value here as reaching the sentinel.
    /// </summary>
    internal static unsafe sbyte* GetNodeColorFlag(TreeNodeBase._Node* node)
    {
        return (sbyte*)node + 45;
    }

    /// <summary>
    /// The key is the first field of the entry, so its address is the entry address reinterpreted.
    /// </summary>
    internal static unsafe LoaderRpcClient** GetNodeKeyPointer(TreeNodeBase._Node* node)
    {
        return CastToKeyPointer(GetNodeValueAddress(node));
    }

    internal static unsafe TreeNodeBase._Node** GetNodeLeftLink(TreeNodeBase._Node* node)
    {
        return (TreeNodeBase._Node**)node;
    }

    internal static unsafe TreeNodeBase._Node** GetNodeParentLink(TreeNodeBase._Node* node)
    {
        return (TreeNodeBase._Node**)((byte*)node + 4);
    }

    internal static unsafe TreeNodeBase._Node** GetNodeRightLink(TreeNodeBase._Node* node)
    {
        return (TreeNodeBase._Node**)((byte*)node + 8);
    }

    /// <summary>
    /// Wraps the node chosen by FindLowerBoundNode in an iterator bound to this tree; a miss yields
    /// the head-node end position.
    /// </summary>
    internal static unsafe OrderedTree.iterator* FindLowerBoundIterator(OrderedTree* tree, OrderedTree.iterator* result, LoaderRpcClient** keyValue)
    {
        InitIteratorAt(result, FindLowerBoundNode(tree, keyValue), tree);
        return result;
    }

    /// <summary>
    /// Reads the head node's left link, which InitTreeContainer and ClearTree point back at the
    /// head when the tree is empty.
    /// </summary>
    internal static unsafe TreeNodeBase._Node** GetHeadLinkRef(OrderedTree* tree)
    {
        return GetNodeLeftLink(*(TreeNodeBase._Node**)((byte*)tree + 24));
    }

    /// <summary>
    /// The right child becomes the pivot and moves up into the place of whereNode, and the pivot's
    /// left subtree becomes whereNode's right subtree.
    /// </summary>
    internal static unsafe void RotateNodeLeft(OrderedTree* tree, TreeNodeBase._Node* whereNode)
    {
        TreeNodeBase._Node* pivot = *GetNodeRightLink(whereNode);
        *GetNodeRightLink(whereNode) = *GetNodeLeftLink(pivot);
        // The moved subtree is re-parented only if it is a real node; a flagged node's parent link
        // is left alone, which matters for the head node because its parent link is the root.
        if (*GetNodeColorFlag(*GetNodeLeftLink(pivot)) == 0)
        {
            *GetNodeParentLink(*GetNodeLeftLink(pivot)) = whereNode;
        }
        *GetNodeParentLink(pivot) = *GetNodeParentLink(whereNode);
        // Whichever link pointed at whereNode (the root slot or one side of its parent) is
        // redirected to the pivot before whereNode is hung under the pivot.
        if (whereNode == *GetRootLinkRef(tree))
        {
            *GetRootLinkRef(tree) = pivot;
        }
        else if (whereNode == *GetNodeLeftLink(*GetNodeParentLink(whereNode)))
        {
            *GetNodeLeftLink(*GetNodeParentLink(whereNode)) = pivot;
        }
        else
        {
            *GetNodeRightLink(*GetNodeParentLink(whereNode)) = pivot;
        }
        *GetNodeLeftLink(pivot) = whereNode;
        *GetNodeParentLink(whereNode) = pivot;
    }

    /// <summary>
    /// Follows right links until the next one reaches a flagged node, so it returns the rightmost
    /// node of the subtree it starts from.
    /// </summary>
    internal static unsafe TreeNodeBase._Node* GetMinimumNode(TreeNodeBase._Node* node)
    {
        while (*GetNodeColorFlag(*GetNodeRightLink(node)) == 0)
        {
            node = *GetNodeRightLink(node);
        }
        return node;
    }

    /// <summary>
    /// Follows left links until the next one reaches a flagged node, so it returns the leftmost
    /// node of the subtree it starts from.
    /// </summary>
    internal static unsafe TreeNodeBase._Node* GetMaximumNode(TreeNodeBase._Node* node)
    {
        while (*GetNodeColorFlag(*GetNodeLeftLink(node)) == 0)
        {
            node = *GetNodeLeftLink(node);
        }
        return node;
    }

    /// <summary>
    /// The head node's right link is one of the three links that InitTreeContainer and ClearTree
    /// reset to the head.
    /// </summary>
    internal static unsafe TreeNodeBase._Node** GetRightmostLinkRef(OrderedTree* tree)
    {
        return GetNodeRightLink(*(TreeNodeBase._Node**)((byte*)tree + 24));
    }

    /// <summary>
    /// The root is kept in the head node's parent link, so an empty tree's root is the head itself.
    /// </summary>
    internal static unsafe TreeNodeBase._Node** GetRootLinkRef(OrderedTree* tree)
    {
        return GetNodeParentLink(*(TreeNodeBase._Node**)((byte*)tree + 24));
    }

    /// <summary>
    /// Mirror of RotateNodeLeft: the left child moves up and its right subtree becomes whereNode's
    /// left subtree.
    /// </summary>
    internal static unsafe void RotateNodeRight(OrderedTree* tree, TreeNodeBase._Node* whereNode)
    {
        TreeNodeBase._Node* pivot = *GetNodeLeftLink(whereNode);
        *GetNodeLeftLink(whereNode) = *GetNodeRightLink(pivot);
        // Same rule as the left rotation: a flagged node keeps its parent link, so the head's root
        // link is not overwritten.
        if (*GetNodeColorFlag(*GetNodeRightLink(pivot)) == 0)
        {
            *GetNodeParentLink(*GetNodeRightLink(pivot)) = whereNode;
        }
        *GetNodeParentLink(pivot) = *GetNodeParentLink(whereNode);
        if (whereNode == *GetRootLinkRef(tree))
        {
            *GetRootLinkRef(tree) = pivot;
        }
        else if (whereNode == *GetNodeRightLink(*GetNodeParentLink(whereNode)))
        {
            *GetNodeRightLink(*GetNodeParentLink(whereNode)) = pivot;
        }
        else
        {
            *GetNodeLeftLink(*GetNodeParentLink(whereNode)) = pivot;
        }
        *GetNodeRightLink(pivot) = whereNode;
        *GetNodeParentLink(whereNode) = pivot;
    }

    /// <summary>
    /// Returns its argument unchanged, as do AssignAllocator and the ReturnSelf variants further
    /// down.
    /// </summary>
    internal static unsafe NativeCopyHelper* ReturnSelf(NativeCopyHelper* helper)
    {
        return helper;
    }

    /// <summary>
    /// Keys are ordered by comparing the stored pointer values, so tree order follows the addresses
    /// of the LoaderRpcClient objects.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LessThanKey(KeyComparer* comparer, LoaderRpcClient** left, LoaderRpcClient** right)
    {
        return *left < *right;
    }

    /// <summary>
    /// Frees the node's memory with delete; the count argument is not read, so one call releases
    /// one node.
    /// </summary>
    internal static unsafe void DeallocateNode(NodeAllocator* allocator, TreeNodeBase._Node* node, uint count)
    {
        delete(node);
    }

    /// <summary>
    /// Destroys only the entry inside the node; DestroyTreeSubtree calls DeallocateNode afterwards
    /// to release the memory.
    /// </summary>
    internal static unsafe void DestroyNode(NodeAllocator* allocator, TreeNodeBase._Node* node)
    {
        DestroyNodeAllocation(node);
    }

    internal static unsafe OrderedTree.iterator* InitIteratorAt(OrderedTree.iterator* iterator, TreeNodeBase._Node* node, OrderedTree* list)
    {
        InitIteratorWithList((OrderedTree.const_iterator*)iterator, node, list);
        return iterator;
    }

    internal static unsafe NodeEntry* GetIteratorValue(OrderedTree.iterator* iterator)
    {
        return DereferenceConstIterator((OrderedTree.const_iterator*)iterator);
    }

    /// <summary>
    /// Delegates to RetreatConstIterator and returns the same iterator so it can be used like a
    /// prefix decrement.
    /// </summary>
    internal static unsafe OrderedTree.const_iterator* DecrementConstIterator(OrderedTree.const_iterator* iterator)
    {
        RetreatConstIterator(iterator);
        return iterator;
    }

    /// <summary>
    /// Rejects an invalid iterator, or a pair for which IteratorBaseEquals fails, through
    /// _invalid_parameter_noinfo, then compares the node pointers kept at iterator offset 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(OrderedTree.const_iterator* iterator, OrderedTree.const_iterator* right)
    {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*)iterator) || !IteratorBaseEquals((std._Iterator_base_aux*)iterator, (std._Iterator_base_aux*)right))
        {
            _invalid_parameter_noinfo();
        }
        return *(TreeNodeBase._Node**)((byte*)iterator + 4) == *(TreeNodeBase._Node**)((byte*)right + 4);
    }

    internal static unsafe TreeNodeBase._Node* GetIteratorNode(OrderedTree.const_iterator* iterator)
    {
        return *(TreeNodeBase._Node**)((byte*)iterator + 4);
    }

    /// <summary>
    /// Copies the key pointer into the first field, then copy-constructs the wide-string record 4
    /// bytes in from the second argument.
    /// </summary>
    internal static unsafe NodeEntry* CreatePair(NodeEntry* entry, LoaderRpcClient** first, StdWString* second)
    {
        *(LoaderRpcClient**)entry = *first;
        CopyRecord((StdWString*)((byte*)entry + 4), second);
        return entry;
    }

    /// <summary>
    /// A null source stores a null pointer and allocates nothing; otherwise the target buffer is
    /// sized to the source byte count, including the terminator.
    /// </summary>
    internal static unsafe void AssignWideFromAnsi(WideStringBuffer* buffer, sbyte* psz, uint nCodePage)
    {
        if (psz == null)
        {
            *(ushort**)buffer = null;
        }
        else
        {
            // Adding 1 takes in the terminating zero, so the converted string comes out
            // terminated; for example, "abc" gives 4, which fits in the 128-character inline area.
            int sourceLength = lstrlenA(psz) + 1;
            int bufferLength = sourceLength;
            // A wide character per source byte is the first guess; that guess may be too small for
            // some code pages, and that case is handled just below.
            EnsureWideBuffer((ushort**)buffer, bufferLength, (ushort*)((byte*)buffer + 4), 128);
            bool failed = MultiByteToWideChar(nCodePage, 0u, psz, sourceLength, *(ushort**)buffer, bufferLength) == 0;
            // Error 122 is ERROR_INSUFFICIENT_BUFFER; only that failure triggers a size query with
            // a null output and a second conversion into a buffer of the reported size.
            if (failed && GetLastError() == 122u)
            {
                bufferLength = MultiByteToWideChar(nCodePage, 0u, psz, sourceLength, null, 0);
                EnsureWideBuffer((ushort**)buffer, bufferLength, (ushort*)((byte*)buffer + 4), 128);
                failed = MultiByteToWideChar(nCodePage, 0u, psz, sourceLength, *(ushort**)buffer, bufferLength) == 0;
            }
            // Any other failure, or a failed retry, is raised through ThrowLastWin32Error, and the
            // buffer may then already have been resized.
            if (failed)
            {
                ThrowLastWin32Error();
            }
        }
    }

    /// <summary>
    /// The entry begins 12 bytes in, right after the three link pointers.
    /// </summary>
    internal static unsafe NodeEntry* GetNodeValueAddress(TreeNodeBase._Node* node)
    {
        return (NodeEntry*)((byte*)node + 12);
    }

    /// <summary>
    /// Starts at the node held in the head's left link; in an empty tree that is the head, so the
    /// result equals the end iterator.
    /// </summary>
    internal static unsafe OrderedTree.iterator* BeginIteratorFromHead(OrderedTree* tree, OrderedTree.iterator* result)
    {
        InitIteratorAt(result, *GetHeadLinkRef(tree), tree);
        return result;
    }

    /// <summary>
    /// The element count lives at tree offset 28; InitTreeContainer and ClearTree set it to 0.
    /// </summary>
    internal static unsafe uint GetTreeSize(OrderedTree* tree)
    {
        return *(uint*)((byte*)tree + 28);
    }

    /// <summary>
    /// Allocates the head node, flags it as the sentinel, and points its root, left and right links
    /// at itself, which is the empty-tree shape that the tree walks rely on.
    /// </summary>
    internal static unsafe void InitTreeContainer(OrderedTree* tree)
    {
        TreeNodeBase._Node** head = (TreeNodeBase._Node**)((byte*)tree + 24);
        *head = AllocateHeadNode(tree);
        *GetNodeColorFlag(*head) = 1;
        *GetRootLinkRef(tree) = *head;
        *GetHeadLinkRef(tree) = *head;
        *GetRightmostLinkRef(tree) = *head;
        *(uint*)((byte*)tree + 28) = 0;
    }

    /// <summary>
    /// Starts at the root with the head as the fallback answer, so a key greater than every stored
    /// key returns the head (end).
    /// </summary>
    internal static unsafe TreeNodeBase._Node* FindLowerBoundNode(OrderedTree* tree, LoaderRpcClient** keyValue)
    {
        TreeNodeBase._Node* node = *GetRootLinkRef(tree);
        TreeNodeBase._Node* result = *(TreeNodeBase._Node**)((byte*)tree + 24);
        while (*GetNodeColorFlag(node) == 0)
        {
            // The comparator sits at tree offset 8. A node whose key is less than the search key
            // is skipped to the right. Otherwise it is remembered and the search continues left
            // for a smaller candidate. For example, with keys 0x10, 0x20 and 0x30, searching 0x20
            // returns the 0x20 node and searching 0x35 returns the head.
            if (LessThanKey((KeyComparer*)((byte*)tree + 8), GetNodeKeyPointer(node), keyValue))
            {
                node = *GetNodeRightLink(node);
            }
            else
            {
                result = node;
                node = *GetNodeLeftLink(node);
            }
        }
        return result;
    }

    internal static unsafe LoaderRpcClient** CastToKeyPointer(NodeEntry* value)
    {
        return (LoaderRpcClient**)value;
    }

    internal static unsafe NativeCopyHelper* AssignAllocator(NativeCopyHelper* helper, NativeCopyHelper* other)
    {
        return helper;
    }

    internal static unsafe void FreeNodePointer(AllocatorHolder* holder, TreeNodeBase._Node** pointer)
    {
        NoOpDeallocate(pointer);
    }

    /// <summary>
    /// Detaches the iterator from any container and nulls its node, leaving a singular iterator.
    /// </summary>
    internal static unsafe OrderedTree.const_iterator* ResetIterator(OrderedTree.const_iterator* iterator)
    {
        ClearIteratorBase((IteratorBase*)iterator);
        *(TreeNodeBase._Node**)((byte*)iterator + 4) = null;
        return iterator;
    }

    /// <summary>
    /// The node is stored before the container check, so a null tree still leaves the node field
    /// set when _invalid_parameter_noinfo is reached.
    /// </summary>
    internal static unsafe OrderedTree.const_iterator* InitIteratorWithList(OrderedTree.const_iterator* iterator, TreeNodeBase._Node* node, OrderedTree* list)
    {
        ClearIteratorBase((IteratorBase*)iterator);
        *(TreeNodeBase._Node**)((byte*)iterator + 4) = node;
        if (list == null)
        {
            _invalid_parameter_noinfo();
        }
        AssignIteratorBase((std._Iterator_base_aux*)iterator, (std._Container_base_aux*)list);
        return iterator;
    }

    /// <summary>
    /// Rejects an invalid iterator and one positioned at its container's head node, then returns
    /// the entry address inside the node.
    /// </summary>
    internal static unsafe NodeEntry* DereferenceConstIterator(OrderedTree.const_iterator* iterator)
    {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*)iterator))
        {
            _invalid_parameter_noinfo();
        }
        TreeNodeBase._Node* node = *(TreeNodeBase._Node**)((byte*)iterator + 4);
        // The container is found through the iterator base, and its head at offset 24 marks the
        // end position, which has no entry to return.
        if (node == *(TreeNodeBase._Node**)((byte*)GetIteratorContainer((std._Iterator_base_aux*)iterator) + 24))
        {
            _invalid_parameter_noinfo();
        }
        return GetNodeValueAddress(node);
    }

    internal static unsafe OrderedTree.const_iterator* IncrementConstIterator(OrderedTree.const_iterator* iterator)
    {
        AdvanceConstIterator(iterator);
        return iterator;
    }

    /// <summary>
    /// Steps in the direction of right links: to the leftmost node of the right subtree, or else
    /// upward past every ancestor reached from its right side.
    /// </summary>
    internal static unsafe void RetreatConstIterator(OrderedTree.const_iterator* iterator)
    {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*)iterator))
        {
            _invalid_parameter_noinfo();
        }
        TreeNodeBase._Node** current = (TreeNodeBase._Node**)((byte*)iterator + 4);
        // An iterator already on a flagged node cannot be moved this way and is reported through
        // _invalid_parameter_noinfo.
        if (*GetNodeColorFlag(*current) != 0)
        {
            _invalid_parameter_noinfo();
        }
        else if (*GetNodeColorFlag(*GetNodeRightLink(*current)) == 0)
        {
            *current = GetMaximumNode(*GetNodeRightLink(*current));
        }
        else
        {
            TreeNodeBase._Node* parent;
            // Climbs while the current node is its parent's right child; the first parent reached
            // from the left side, or the head, becomes the new position.
            while (true)
            {
                parent = *GetNodeParentLink(*current);
                if (*GetNodeColorFlag(parent) != 0 || *current != *GetNodeRightLink(parent))
                {
                    break;
                }
                *current = parent;
            }
            *current = parent;
        }
    }

    /// <summary>
    /// Both ClearIteratorBase and ClearIteratorBaseCore only forward to ResetIteratorBase through
    /// pointer casts.
    /// </summary>
    internal static unsafe IteratorBase* ClearIteratorBase(IteratorBase* iterator)
    {
        ClearIteratorBaseCore((IteratorBaseCore*)iterator);
        return iterator;
    }

    internal static unsafe IteratorBaseCore* ClearIteratorBaseCore(IteratorBaseCore* iterator)
    {
        ResetIteratorBase((std._Iterator_base_aux*)iterator);
        return iterator;
    }

    /// <summary>
    /// The copy helper at tree offset 20 supplies the limit, which GetMaxAllocationCount fixes at
    /// 134217727.
    /// </summary>
    internal static unsafe uint GetTreeMaxSize(OrderedTree* tree)
    {
        return GetMaxAllocationCount((NativeCopyHelper*)((byte*)tree + 20));
    }

    /// <summary>
    /// The head pointer is read before the subtree is destroyed, so the root and both edge links
    /// can be pointed back at it, restoring the empty shape that InitTreeContainer creates.
    /// </summary>
    internal static unsafe void ClearTree(OrderedTree* tree)
    {
        TreeNodeBase._Node* head = *(TreeNodeBase._Node**)((byte*)tree + 24);
        DestroyTreeSubtree(tree, *GetRootLinkRef(tree));
        *GetRootLinkRef(tree) = head;
        *(uint*)((byte*)tree + 28) = 0;
        *GetHeadLinkRef(tree) = head;
        *GetRightmostLinkRef(tree) = head;
    }

    internal static unsafe OrderedTree.iterator* IncrementIterator(OrderedTree.iterator* iterator)
    {
        IncrementConstIterator((OrderedTree.const_iterator*)iterator);
        return iterator;
    }

    /// <summary>
    /// Steps in the direction of left links: from the head it moves to the head's right link, from
    /// a node with a real left child it moves to that subtree's rightmost node, and otherwise it
    /// climbs.
    /// </summary>
    internal static unsafe void AdvanceConstIterator(OrderedTree.const_iterator* iterator)
    {
        if (!IteratorBaseIsValid((std._Iterator_base_aux*)iterator))
        {
            _invalid_parameter_noinfo();
        }
        TreeNodeBase._Node** current = (TreeNodeBase._Node**)((byte*)iterator + 4);
        if (*GetNodeColorFlag(*current) != 0)
        {
            *current = *GetNodeRightLink(*current);
            // Starting from the head and landing on another flagged node means the tree is empty,
            // which is reported as an invalid parameter.
            if (*GetNodeColorFlag(*current) != 0)
            {
                _invalid_parameter_noinfo();
            }
        }
        else if (*GetNodeColorFlag(*GetNodeLeftLink(*current)) == 0)
        {
            *current = GetMinimumNode(*GetNodeLeftLink(*current));
        }
        else
        {
            TreeNodeBase._Node* parent;
            // Climbs while the current node is its parent's left child and stops at the first
            // parent reached from its right side, or at the head.
            while (true)
            {
                parent = *GetNodeParentLink(*current);
                if (*GetNodeColorFlag(parent) != 0 || *current != *GetNodeLeftLink(parent))
                {
                    break;
                }
                *current = parent;
            }
            // After the climb the current node is a real node, so this branch normally assigns the
            // parent, which may be the head (end).
            if (*GetNodeColorFlag(*current) != 0)
            {
                _invalid_parameter_noinfo();
            }
            else
            {
                *current = parent;
            }
        }
    }

    /// <summary>
    /// Recurses into each right subtree but walks left links in a loop, so recursion depth follows
    /// right-link chains rather than the full tree height.
    /// </summary>
    internal static unsafe void DestroyTreeSubtree(OrderedTree* tree, TreeNodeBase._Node* rootNode)
    {
        TreeNodeBase._Node* node = rootNode;
        while (*GetNodeColorFlag(node) == 0)
        {
            DestroyTreeSubtree(tree, *GetNodeRightLink(node));
            // The left link is read before the node is destroyed and freed; reading it afterwards
            // would touch released memory.
            node = *GetNodeLeftLink(node);
            // The allocator at tree offset 12 is used; the entry is destroyed first and the node
            // memory is freed second.
            DestroyNode((NodeAllocator*)((byte*)tree + 12), rootNode);
            DeallocateNode((NodeAllocator*)((byte*)tree + 12), rootNode, 1u);
            rootNode = node;
        }
    }

    /// <summary>
    /// The count is a constant above zero, so the 1 fallback is never taken and 134217727 is always
    /// returned.
    /// </summary>
    internal static unsafe uint GetMaxAllocationCount(NativeCopyHelper* helper)
    {
        uint count = 134217727u;
        return 0u < count ? count : 1u;
    }

    /// <summary>
    /// Ignores the allocator and passes the count with a null hint to AllocateNodeStorage.
    /// </summary>
    internal static unsafe TreeNodeBase._Node* AllocateNode(NodeAllocator* allocator, uint count)
    {
        return AllocateNodeStorage(count, null);
    }

    internal static unsafe void AssignNodePointer(AllocatorHolder* holder, TreeNodeBase._Node** pointer, TreeNodeBase._Node** value)
    {
        AllocateNodePointer(pointer, value);
    }

    /// <summary>
    /// Same field-by-field copy as CreatePair: the key pointer is copied directly and the string
    /// record is copy-constructed.
    /// </summary>
    internal static unsafe NodeEntry* AssignPair(NodeEntry* entry, NodeEntry* other)
    {
        *(LoaderRpcClient**)entry = *(LoaderRpcClient**)other;
        CopyRecord((StdWString*)((byte*)entry + 4), (StdWString*)((byte*)other + 4));
        return entry;
    }

    /// <summary>
    /// Only a block that differs from the inline buffer is freed, so a string that fitted inline is
    /// left untouched.
    /// </summary>
    internal static unsafe void FreeWideBuffer(ushort* pBuff, ushort* pszFixedBuffer, int nFixedBufferLength)
    {
        if (pBuff != pszFixedBuffer)
        {
            free(pBuff);
        }
    }

    /// <summary>
    /// Flags of 0 mean the entry is destroyed but the memory is not deleted here.
    /// </summary>
    internal static unsafe void DestroyNodeAllocation(TreeNodeBase._Node* node)
    {
        DestroyNodeWithFlags(node, 0u);
    }

    /// <summary>
    /// A null pointer slot, a negative length or a null inline buffer is rejected with the
    /// invalid-argument HRESULT before any allocation.
    /// </summary>
    internal static unsafe void EnsureWideBuffer(ushort** ppBuff, int nLength, ushort* pszFixedBuffer, int nFixedBufferLength)
    {
        if (ppBuff == null)
        {
            ThrowHResult(-2147024809);
        }
        if (nLength < 0)
        {
            ThrowHResult(-2147024809);
        }
        if (pszFixedBuffer == null)
        {
            ThrowHResult(-2147024809);
        }
        // Four cases follow. A heap block that must still exceed the 128-character inline area is
        // reallocated. A heap block that no longer needs to is freed in favour of the inline area.
        // Inline storage that must grow gets a new zeroed heap block. Otherwise the inline area is
        // used.
        if (*ppBuff != pszFixedBuffer)
        {
            if (nLength > nFixedBufferLength)
            {
                // For example, growing to 200 characters asks for 200 elements of 2 bytes each,
                // 400 bytes in all.
                ushort* resized = (ushort*)_recalloc(*ppBuff, (uint)nLength, 2u);
                if (resized == null)
                {
                    ThrowHResult(-2147024882);
                }
                *ppBuff = resized;
            }
            else
            {
                // After freeing, the pointer is reset to the inline buffer so it never refers to
                // the released block.
                free(*ppBuff);
                *ppBuff = pszFixedBuffer;
            }
        }
        else if (nLength > nFixedBufferLength)
        {
            *ppBuff = (ushort*)calloc((uint)nLength, 2u);
        }
        else
        {
            *ppBuff = pszFixedBuffer;
        }
        // Catches a failed calloc; a failed _recalloc has already raised the out-of-memory HRESULT
        // above.
        if (*ppBuff == null)
        {
            ThrowHResult(-2147024882);
        }
    }

    internal static unsafe void NoOpDeallocate(TreeNodeBase._Node** pointer)
    {
    }

    internal static unsafe AllocatorHolder* ReturnSelfUz(AllocatorHolder* holder, NativeCopyHelper* other)
    {
        return holder;
    }

    internal static unsafe NodeAllocator* ReturnSelfUx(NodeAllocator* allocator, NativeCopyHelper* other)
    {
        return allocator;
    }

    /// <summary>
    /// Constructs a pointer-sized slot in place and copies the value into it only when placement
    /// returns a non-null address.
    /// </summary>
    internal static unsafe void AllocateNodePointer(TreeNodeBase._Node** pointer, TreeNodeBase._Node** value)
    {
        TreeNodeBase._Node** slot = (TreeNodeBase._Node**)PlacementNew(4u, pointer);
        if (slot != null)
        {
            *slot = *value;
        }
    }

    internal static unsafe FileAllocatorRef* ReturnSelfLu(FileAllocatorRef* allocator, NativeCopyHelper* other)
    {
        return allocator;
    }

    /// <summary>
    /// Bit 1 of the flags decides whether the node's memory is deleted after its entry is
    /// destroyed; the node pointer is returned either way.
    /// </summary>
    internal static unsafe void* DestroyNodeWithFlags(TreeNodeBase._Node* node, uint flags)
    {
        DestroyNodeValue(node);
        if ((flags & 1u) != 0u)
        {
            delete(node);
        }
        return node;
    }

    /// <summary>
    /// The entry starts at node offset 12, and ClearNodeValue destroys the record 4 bytes further
    /// in.
    /// </summary>
    internal static unsafe void DestroyNodeValue(TreeNodeBase._Node* node)
    {
        ClearNodeValue((NodeEntry*)((byte*)node + 12));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitConnectOptions(LoaderConnectOptions* options)
    {
        // Zeroes the integer at offset 4 and initializes 21 wide-string records spaced 28 bytes
        // apart, from offset 8 through 568. It sets the integers at 604 and 616 to -1 and the byte
        // at 614 to 1, and clears the other integers and flag bytes. It always returns true.
        byte* fields = (byte*)options;
        *(int*)(fields + 4) = 0;
        InitRecord((StdWString*)(fields + 8));
        InitRecord((StdWString*)(fields + 36));
        InitRecord((StdWString*)(fields + 64));
        InitRecord((StdWString*)(fields + 92));
        InitRecord((StdWString*)(fields + 120));
        InitRecord((StdWString*)(fields + 148));
        *(int*)(fields + 596) = 0;
        *(int*)(fields + 600) = 0;
        *(int*)(fields + 604) = -1;
        *(sbyte*)(fields + 608) = 0;
        *(sbyte*)(fields + 609) = 0;
        *(sbyte*)(fields + 610) = 0;
        *(sbyte*)(fields + 612) = 0;
        *(sbyte*)(fields + 613) = 0;
        *(int*)(fields + 616) = -1;
        InitRecord((StdWString*)(fields + 176));
        InitRecord((StdWString*)(fields + 204));
        InitRecord((StdWString*)(fields + 232));
        InitRecord((StdWString*)(fields + 260));
        InitRecord((StdWString*)(fields + 288));
        InitRecord((StdWString*)(fields + 316));
        InitRecord((StdWString*)(fields + 344));
        InitRecord((StdWString*)(fields + 372));
        InitRecord((StdWString*)(fields + 400));
        InitRecord((StdWString*)(fields + 428));
        InitRecord((StdWString*)(fields + 456));
        InitRecord((StdWString*)(fields + 484));
        InitRecord((StdWString*)(fields + 512));
        InitRecord((StdWString*)(fields + 540));
        *(sbyte*)(fields + 614) = 1;
        InitRecord((StdWString*)(fields + 568));
        *(sbyte*)(fields + 620) = 0;
        return true;
    }

    /// <summary>
    /// Destroys the options, and deletes their memory as well only when bit 1 of the flags is set.
    /// </summary>
    internal static unsafe void* DisposeConnectOptions(LoaderConnectOptions* options, uint flags)
    {
        DestroyConnectOptions(options);
        if ((flags & 1u) != 0u)
        {
            delete(options);
        }
        return options;
    }

    /// <summary>
    /// Clears the five flag bytes at offsets 4 through 8 and always reports success.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitSummaryOptions(LoaderSummaryOptions* options)
    {
        *((sbyte*)options + 4) = 0;
        *((sbyte*)options + 5) = 0;
        *((sbyte*)options + 6) = 0;
        *((sbyte*)options + 7) = 0;
        *((sbyte*)options + 8) = 0;
        return true;
    }

    /// <summary>
    /// Clears the bytes at offsets 4, 36 and 37 and always reports success.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitSubscriptionOptions(LoaderSubscriptionOptions* options)
    {
        *((sbyte*)options + 36) = 0;
        *((sbyte*)options + 4) = 0;
        *((sbyte*)options + 37) = 0;
        return true;
    }

    /// <summary>
    /// Sets the integer at offset 4 to -1 and clears the byte at offset 12; the return value is
    /// always true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitVersionCheckOptions(LoaderVersionCheckOptions* options)
    {
        *(int*)((byte*)options + 4) = -1;
        *((sbyte*)options + 12) = 0;
        return true;
    }

    /// <summary>
    /// The output string is initialized before anything else, so the caller gets a constructed
    /// string on both the success and the failure path.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HandlePasswordRequest3(LoaderDeviceServicesImpl* services, uint ulPIN, ushort* wcsGUID, uint nRemainingAttempts, uint nMaxAttempts, StdWString* rstrPassword)
    {
        SecureString password = null;
        InitRecord(rstrPassword);
        DeviceHandle* deviceHandle = (DeviceHandle*)((byte*)services + 4);
        // The managed handler is called only when the device handle at services offset 4 has a
        // target. It receives "LoaderClient", 0 and the attempt counts, and a false answer from it
        // leaves the output as initialized.
        if (GetDeviceHandleTarget(deviceHandle) != null && GetDeviceHandleTargetCopy(deviceHandle).HandlePasswordRequest("LoaderClient", 0, nRemainingAttempts, nMaxAttempts, ref password))
        {
            // Only after the handler accepts is the SecureString's content copied into the native
            // wide string.
            Utilities.ManagedSecureStringToStlWString(password, rstrPassword);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The device handle lives at offset 8 of the mailbox services; ResetMailbox clears it along
    /// with the activation-data handle at offset 4.
    /// </summary>
    internal static unsafe void SetDeviceMailbox(LoaderMailboxServicesImpl* services, IDeviceInternal device)
    {
        SetDeviceHandleTarget((DeviceHandle*)((byte*)services + 8), device);
    }

    internal static unsafe void ResetMailbox(LoaderMailboxServicesImpl* services)
    {
        SetDeviceHandleTarget((DeviceHandle*)((byte*)services + 8), null);
        SetActivationDataHandleTarget((ActivationDataHandle*)((byte*)services + 4), null);
    }

    /// <summary>
    /// Returns true for any radio type and PIN.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsMailboxAvailable(LoaderMailboxServicesImpl* services, uint ulMailServerRadioType, uint ulDevicePIN)
    {
        return true;
    }

    /// <summary>
    /// The mailbox services sit at offset 12 and are reset before being handed the device, so their
    /// activation-data handle starts cleared.
    /// </summary>
    internal static unsafe void InitDataServices(LoaderDataServicesImpl* services, IDeviceInternal device)
    {
        SetDeviceHandleTarget((DeviceHandle*)((byte*)services + 8), device);
        ResetMailbox((LoaderMailboxServicesImpl*)((byte*)services + 12));
        SetDeviceMailbox((LoaderMailboxServicesImpl*)((byte*)services + 12), device);
    }

    /// <summary>
    /// Returns null for every call, so callers get no policy services object from this
    /// implementation.
    /// </summary>
    internal static unsafe LoaderPolicyServices* GetPolicyServices(LoaderDataServicesImpl* services)
    {
        return null;
    }

    internal static unsafe LoaderDeviceServices* GetDeviceServices(LoaderDataServicesImpl* services)
    {
        return (LoaderDeviceServices*)((byte*)services + 4);
    }

    /// <summary>
    /// Points at the same embedded mailbox services that InitDataServices set up.
    /// </summary>
    internal static unsafe LoaderMailboxServices* GetMailboxServices(LoaderDataServicesImpl* services)
    {
        return (LoaderMailboxServices*)((byte*)services + 12);
    }

    /// <summary>
    /// All three outputs are set to true whatever the PIN and password, and the call always
    /// succeeds.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetWebSLFlags(LoaderDataServicesImpl* services, uint ulPIN, ushort* wcsPassword, bool* bEnableWebSL, bool* bEnableWebSLForTORRORA, bool* bEligibleBBUser)
    {
        *bEnableWebSL = true;
        *bEnableWebSLForTORRORA = true;
        *bEligibleBBUser = true;
        return true;
    }

    /// <summary>
    /// Returns true for any input, and nothing is written through bWebSLEnabled.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ReportServicingStatus(LoaderDataServicesImpl* services, uint ulPIN, uint ulHardwareID, uint ulVendorID, [MarshalAs(UnmanagedType.U1)] bool bServicedByBES, [MarshalAs(UnmanagedType.U1)] bool bServicedByUnite, int nWebSLAllowed, bool* bWebSLEnabled)
    {
        return true;
    }

    internal static unsafe HWND__* GetParentWindow(LoaderPresenterImpl* presenter)
    {
        return null;
    }

    /// <summary>
    /// Like the other notifications below, this reads the client event handle at presenter offset 4
    /// and calls it only when it has a target; an empty string is passed as the operation text.
    /// </summary>
    internal static unsafe void NotifyOperationBegin(LoaderPresenterImpl* presenter)
    {
        ClientEventHandleRef* handle = (ClientEventHandleRef*)((byte*)presenter + 4);
        if (GetClientEventHandle(handle) != null)
        {
            GetClientEventHandleCopy(handle).OnOperationBegin("");
        }
    }

    internal static unsafe void NotifyOperationEnd(LoaderPresenterImpl* presenter)
    {
        ClientEventHandleRef* handle = (ClientEventHandleRef*)((byte*)presenter + 4);
        if (GetClientEventHandle(handle) != null)
        {
            GetClientEventHandleCopy(handle).OnOperationEnd("");
        }
    }

    internal static unsafe void NotifyCancelEnable(LoaderPresenterImpl* presenter, [MarshalAs(UnmanagedType.U1)] bool bCancellable)
    {
        // The message is logged before the handler check, so it appears even when no handler is
        // attached.
        LogService.Logger.DebugFormat("[Torrora::Desktop::Services::Device::AppLoader::LoaderPresenterImpl::OnCancelEnable] Enabled: {0}", bCancellable);
        ClientEventHandleRef* handle = (ClientEventHandleRef*)((byte*)presenter + 4);
        if (GetClientEventHandle(handle) != null)
        {
            GetClientEventHandleCopy(handle).OnCancelStateChange(bCancellable);
        }
    }

    internal static unsafe void NotifyTaskUpdate(LoaderPresenterImpl* presenter, LoaderRpcTaskSummary* pLoaderTaskSummary)
    {
        ClientEventHandleRef* handle = (ClientEventHandleRef*)((byte*)presenter + 4);
        if (GetClientEventHandle(handle) != null)
        {
            // The native task summary is wrapped in a managed object only when a handler exists,
            // so no object is built otherwise.
            TaskSummary summary = new TaskSummary(pLoaderTaskSummary);
            GetClientEventHandleCopy(handle).OnTaskUpdate(summary);
        }
    }

    internal static unsafe void NotifyProgressUpdate(LoaderPresenterImpl* presenter, LoaderRpcProgressUpdateDetails* pLoaderProgressUpdateDetails)
    {
        ClientEventHandleRef* handle = (ClientEventHandleRef*)((byte*)presenter + 4);
        if (GetClientEventHandle(handle) != null)
        {
            // Same pattern as NotifyTaskUpdate: the native progress details are wrapped only after
            // the handler check passes.
            ProgressUpdateSummary summary = new ProgressUpdateSummary(pLoaderProgressUpdateDetails);
            GetClientEventHandleCopy(handle).OnProgressUpdate(summary);
        }
    }
}
