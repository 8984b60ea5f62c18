/*
 * Stores values under comparable indices in a binary search tree that is never rebalanced. The
 * tree has one node per distinct index, and each node keeps its values in a FIFO queue. Add
 * inserts through AddToTree and then updates cached pointers to the lowest and highest nodes.
 * RemoveLowest and RemoveHighest use those pointers to take values from either end without
 * searching. Once a node's queue empties, they splice the node out and find the new end.
 * Enumeration copies the tree in order into a list, in the direction chosen at construction. There
 * is no locking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torrora.Common.Utilities.Collection
{
    // if sorted container is strings, they'll be sorted lexically (sorting uses CompareTo)
    public class SortedCollection<TIndex, TValue> : IEnumerable<KeyValuePair<TIndex, TValue>>
        where TIndex : IComparable
    {
        /// <summary>
        /// A node compares by Index only. Parent links let the removal code unlink a node from the
        /// node above it.
        /// </summary>
        private class BinaryTreeNode : IComparable
        {
            public BinaryTreeNode(TIndex index, BinaryTreeNode parent)
            {
                Index = index;
                Parent = parent;
                Values = new Queue<TValue>();
            }

            public TIndex Index { get; private set; }

            public Queue<TValue> Values { get; private set; }

            public BinaryTreeNode Parent { get; set; }
            public BinaryTreeNode Left { get; set; }
            public BinaryTreeNode Right { get; set; }

            /// <summary>
            /// Only MakeNewRoot sets this flag. The removal code uses it to tell whether the end
            /// node has a parent to unlink from.
            /// </summary>
            public bool IsRoot { get; set; }

            public void Add(TValue value)
            {
                Values.Enqueue(value);
            }

            public TValue RemoveOne()
            {
                return Values.Dequeue();
            }

            public bool IsEmpty
            {
                get { return Values.Count == 0; }
            }

            public int CompareTo(object obj)
            {
                BinaryTreeNode that = (BinaryTreeNode)obj;
                return Index.CompareTo(that.Index);
            }
        }

        /// <summary>
        /// Counts values, not nodes: two values added at the same index count as two.
        /// </summary>
        private int _count;
        /// <summary>
        /// Fixed at construction. It only changes enumeration order; RemoveLowest and RemoveHighest
        /// are unaffected.
        /// </summary>
        private SortDirection _sortDirection;
        private BinaryTreeNode _rootNode;
        /// <summary>
        /// These are the leftmost and rightmost nodes of the tree, and both are null when the tree
        /// is empty.
        /// </summary>
        private BinaryTreeNode _lowNode;
        private BinaryTreeNode _highNode;


        public SortedCollection(SortDirection defaultSortDirection = SortDirection.LowestToHighest)
        {
            _sortDirection = defaultSortDirection;
        }


        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// LINQ Count() enumerates the whole collection, which builds the full list through
        /// GetEnumerator. It costs O(n) and can be compared with _count.
        /// </summary>
        public int DebugCount
        {
            get { return this.Count(); }
        }

        public TIndex LowIndex
        {
            get
            {
                Validate.AssertNotNull(_lowNode);
                return _lowNode.Index;
            }
        }

        public TIndex HighIndex
        {
            get
            {
                Validate.AssertNotNull(_highNode);
                return _highNode.Index;
            }
        }

        public void Add(TIndex index, TValue value)
        {
            // The first node is the root and is also both the lowest and the highest node.
            if (_rootNode == null)
            {
                _rootNode = MakeNewRoot(new BinaryTreeNode(index, null));
                _rootNode.Add(value);

                _lowNode = _rootNode;
                _highNode = _rootNode;

                ++_count;
                return;
            }

            BinaryTreeNode node = AddToTree(_rootNode, index, value);
            UpdateHighAndLowNode(node);

            ++_count;
        }

        private void UpdateHighAndLowNode(BinaryTreeNode node)
        {
            // Example: with low 3 and high 8, adding 1 makes a left child of 3, and that child
            // becomes _lowNode. Adding 5 changes neither end. Adding an existing index compares
            // equal and changes nothing.
            int compareToResult = node.CompareTo(_lowNode);
            if (compareToResult < 0)
            {
                _lowNode = node;
                // A new lowest node must be the leftmost node, so it has no left child.
                Validate.AssertIsNull(_lowNode.Left);
            }

            compareToResult = node.CompareTo(_highNode);
            if (compareToResult > 0)
            {
                _highNode = node;
                Validate.AssertIsNull(_highNode.Right);
            }
        }

        /// <summary>
        /// Removes the oldest value at the lowest index. The node stays in the tree while its queue
        /// still holds values.
        /// </summary>
        public TValue RemoveLowest()
        {
            TValue result = _lowNode.RemoveOne();
            --_count;

            if (_lowNode.IsEmpty)
            {
                // A root that is the lowest node has no left subtree. If it is also the highest,
                // it is the only node and the tree empties. Otherwise every other node is in its
                // right subtree, which becomes the tree.
                if (_lowNode.IsRoot)
                {
                    if (_highNode.IsRoot)
                    {
                        _lowNode = null;
                        _rootNode = null;
                        _highNode = null;

                        return result;
                    }

                    _rootNode = MakeNewRoot(_rootNode.Right);
                    _lowNode = FindLowest(_rootNode);

                    return result;
                }

                // A non-root lowest node is its parent's left child and has no left child. Its
                // right subtree sorts between it and the parent, so it takes the node's place.
                // Example: after adding 5, 3, 4, emptying 3 makes 4 the left child of 5, and
                // FindLowest(4) makes 4 the lowest.
                if (_lowNode.Right != null)
                {
                    _lowNode.Parent.Left = _lowNode.Right;
                    _lowNode.Right.Parent = _lowNode.Parent;
                    _lowNode = FindLowest(_lowNode.Right);
                }
                else
                {
                    // With no children left, everything remaining is at least the parent's index,
                    // so the parent becomes the lowest.
                    _lowNode.Parent.Left = null;
                    _lowNode = _lowNode.Parent;
                }

                return result;
            }

            return result;
        }

        /// <summary>
        /// Clearing Parent detaches the new root from the removed node.
        /// </summary>
        private BinaryTreeNode MakeNewRoot(BinaryTreeNode nextRootNode)
        {
            nextRootNode.IsRoot = true;
            nextRootNode.Parent = null;

            return nextRootNode;
        }

        /// <summary>
        /// Follows Left links. The recursion depth is the height of the tree.
        /// </summary>
        private BinaryTreeNode FindLowest(BinaryTreeNode node)
        {
            if (node.Left != null)
                return FindLowest(node.Left);

            return node;
        }

        public TValue RemoveHighest()
        {
            TValue result = _highNode.RemoveOne();
            --_count;

            if (_highNode.IsEmpty)
            {
                if (_highNode.IsRoot)
                {
                    if (_lowNode.IsRoot)
                    {
                        _lowNode = null;
                        _rootNode = null;
                        _highNode = null;

                        return result;
                    }

                    // A root that is the highest node has no right subtree, so its left subtree
                    // becomes the whole tree.
                    _rootNode = MakeNewRoot(_rootNode.Left);
                    _highNode = FindHighest(_rootNode);

                    return result;
                }

                // This mirrors RemoveLowest. The highest node's left subtree sorts between it and
                // its parent, so it takes the node's place as the parent's right child.
                if (_highNode.Left != null)
                {
                    _highNode.Parent.Right = _highNode.Left;
                    _highNode.Left.Parent = _highNode.Parent;
                    _highNode = FindHighest(_highNode.Left);
                }
                else
                {
                    _highNode.Parent.Right = null;
                    _highNode = _highNode.Parent;
                }
            }

            return result;
        }

        private BinaryTreeNode FindHighest(BinaryTreeNode node)
        {
            if (node.Right != null)
                return FindHighest(node.Right);

            return node;
        }

        /// <summary>
        /// Returns the node's own queue, not a copy, so a later Add or removal at that index
        /// changes what it yields. A missing index throws KeyNotFoundException, and so does any
        /// lookup on an empty collection.
        /// </summary>
        public IEnumerable<TValue> this[TIndex index]
        {
            get { return GetFromTree(_rootNode, index); }
        }

        private IEnumerable<TValue> GetFromTree(BinaryTreeNode node, TIndex index)
        {
            if (node == null)
                throw new KeyNotFoundException();

            int compareToResult = index.CompareTo(node.Index);

            if (compareToResult == 0)
                return node.Values;

            if (compareToResult > 0)
                return GetFromTree(node.Right, index);

            return GetFromTree(node.Left, index);
        }

        /// <summary>
        /// Descends by comparison. When the child slot on the path is empty, it creates a node with
        /// that index and recurses into it, where the comparison is zero and the value is queued.
        /// It returns the node holding the value so Add can check the ends. Adding indices in
        /// ascending order, such as 1, 2, 3, builds a chain of right children, so the recursion
        /// depth grows with the number of distinct indices.
        /// </summary>
        private BinaryTreeNode AddToTree(BinaryTreeNode node, TIndex index, TValue value)
        {
            int compareToResult = index.CompareTo(node.Index);

            if (compareToResult == 0)
            {
                node.Add(value);
                return node;
            }

            if (compareToResult < 0)
            {
                if (node.Left == null)
                    node.Left = new BinaryTreeNode(index, node);

                return AddToTree(node.Left, index, value);
            }

            if (node.Right == null)
                node.Right = new BinaryTreeNode(index, node);

            return AddToTree(node.Right, index, value);
        }

        /// <summary>
        /// An in-order walk. Values at one index are added in their queue order, which is insertion
        /// order.
        /// </summary>
        private void AddFromLowestToHighest(List<KeyValuePair<TIndex, TValue>> list, BinaryTreeNode node)
        {
            if (node == null) return;

            if (node.Left != null)
                AddFromLowestToHighest(list, node.Left);

            list.AddRange(node.Values.Select(v => new KeyValuePair<TIndex, TValue>(node.Index, v)));

            if (node.Right != null)
                AddFromLowestToHighest(list, node.Right);
        }

        /// <summary>
        /// A reverse in-order walk. Values that share an index still appear in insertion order,
        /// even though the indices descend.
        /// </summary>
        private void AddFromHighestToLowest(List<KeyValuePair<TIndex, TValue>> list, BinaryTreeNode node)
        {
            if (node == null) return;

            if (node.Right != null)
                AddFromHighestToLowest(list, node.Right);

            list.AddRange(node.Values.Select(v => new KeyValuePair<TIndex, TValue>(node.Index, v)));

            if (node.Left != null)
                AddFromHighestToLowest(list, node.Left);
        }

        /// <summary>
        /// The order follows the enumerator, so it depends on _sortDirection.
        /// </summary>
        public IEnumerable<TValue> Values
        {
            get { return this.Select(pair => pair.Value); }
        }

        /// <summary>
        /// Each call builds a full snapshot list in O(n). Changes made after this call are not seen
        /// by the returned enumerator.
        /// </summary>
        public IEnumerator<KeyValuePair<TIndex, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TIndex, TValue>> items = new List<KeyValuePair<TIndex, TValue>>();

            if (_sortDirection == SortDirection.HighestToLowest)
                AddFromHighestToLowest(items, _rootNode);
            else
                AddFromLowestToHighest(items, _rootNode);

            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
