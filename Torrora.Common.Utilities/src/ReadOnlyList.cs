using System.Collections;
using System.Collections.Generic;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// A read-only, shallow-commit list object.
    /// </summary>
    /// <typeparam name="T">The T to hold - the objects may or may not be immutable.</typeparam>
    public sealed class ReadOnlyList<T> : IList<T>
    {
        #region Data members

        /// <summary>
        /// Holds a reference, not a copy, so later changes to the wrapped list show through this
        /// view.
        /// </summary>
        private readonly IList<T> _wrapped;

        /// <summary>
        /// Shared instance; this is safe because the wrapped empty array can never change.
        /// </summary>
        public static readonly ReadOnlyList<T> Empty = new ReadOnlyList<T>(new T[0]);
        
        #endregion // Data members

        #region Object lifecycle

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyList{T}"/> class, such that this instance wraps the list specified.
        /// The list specified must not be null.
        /// </summary>
        /// <param name="toWrap">The list that this instance wraps.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="toWrap"/> is <see langword="null"/>.</exception>
        public ReadOnlyList(IList<T> toWrap)
        {
            Validate.ParamNotNull(toWrap, "toWrap");
            _wrapped = toWrap;
        }

        #endregion // Object lifecycle

        #region IList<T> members

        public IEnumerator<T> GetEnumerator()
        {
            return _wrapped.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _wrapped.GetEnumerator();
        }

        public T this[int index]
        {
            get { return _wrapped[index]; }
            // Every mutating member throws NotSupportedException, matching IsReadOnly returning
            // true.
            set { throw new System.NotSupportedException(); }
        }

        public int Count
        {
            get { return _wrapped.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public void Add(T item)
        {
            throw new System.NotSupportedException();
        }

        public int IndexOf(T item)
        {
            return _wrapped.IndexOf(item);
        }

        public void Clear()
        {
            throw new System.NotSupportedException();
        }

        public void CopyTo(T[] array, int start)
        {
            _wrapped.CopyTo(array, start);
        }

        public bool Contains(T item)
        {
            return _wrapped.Contains(item);
        }

        public void Insert(int index, T item)
        {
            throw new System.NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region Utility functions

        /// <summary>
        /// Return a new read-only list that contains all the contents of the IEnumerable instance specified.
        /// </summary>
        /// <param name="toCopy">The IEnumerable instance to copy</param>
        /// <returns>A new read-only list lclone of the IEnumerable instance specified.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="toCopy"/> is <c>null</c></exception>
        public static ReadOnlyList<T> ShallowCopyFrom(IEnumerable<T> toCopy)
        {
            Validate.ParamNotNull(toCopy, "toCopy");

            // Copies the items into a new list, so a later change to the source does not affect
            // the result; the items themselves are shared, not copied.
            List<T> copiedList = new List<T>();
            foreach (T item in toCopy)
            {
                copiedList.Add(item);
            }

            return new ReadOnlyList<T>(copiedList);
        }
        
        #endregion // Utility functions
    }
}
