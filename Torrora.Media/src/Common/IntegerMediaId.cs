using System;
using System.Globalization;

namespace Torrora.Media.Common
{
    /// <summary>
    /// Represents a static id for a <see cref="Media.IMediaItem"/> using a 
    /// <see cref="Media.Common.IntegerMediaId"/> for the id.
    /// </summary>
    /// <description>
    /// Other Media.dll classes inherit from this class providing more type safety for ids, and
    /// therefore, for methods that take ids.
    /// </description>
    public abstract class IntegerMediaId : IMediaRef, IComparable
    {
        #region Fields

        /// <summary>
        /// Equality, ordering and hashing all depend on this one value.
        /// </summary>
        protected readonly long _id;

        #endregion

        #region Constructors

        public IntegerMediaId(long id)
        {
            _id = id;
        }

        #endregion

        #region Properties

        public long Id
        {
            get { return _id; }
        }

        // Explicit, so album ids keep their own file name form (AlbumIdConversion.ToFileNameString, Torrora.Media.Sync).
        string IMediaRef.ToFileNameString()
        {
            return string.Format("{0:x}", _id);
        }

        #endregion

        #region ITorroraMedia Members

        public long AsInt64
        {
            get { return _id; }
        }

        #endregion

        #region IComparable Members

        /// <summary>
        /// Ids compare by their numeric value. Throws when the other object is not an
        /// IntegerMediaId, or when the values are equal but the types differ.
        /// </summary>
        public int CompareTo(object other)
        {
            if (other is IntegerMediaId)
            {
                IntegerMediaId id2 = (IntegerMediaId)other;

                if (_id < id2._id)
                {
                    return -1;
                }
                if (_id > id2._id)
                {
                    return 1;
                }
                if (Equals(id2))
                {
                    return 0;
                }
            }
            // A null argument also reaches this throw.
            throw new InvalidOperationException();
        }

        #endregion

        #region Cast operator

        /// <summary>
        /// An explicit cast to get at the value without hitting Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static explicit operator long(IntegerMediaId id)
        {
            return id._id;
        }

        #endregion

        #region Object Overrides

        public override bool Equals(object other)
        {
            // Ids of different subclasses are never equal, even when their values match.
            if (other == null || GetType() != other.GetType())
            {
                return false;
            }

            if (other is IntegerMediaId)
            {
                IntegerMediaId id2 = (IntegerMediaId)other;

                if (_id == id2._id)
                {
                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        /// <summary>
        /// Two nulls are equal; a null never equals a non-null id.
        /// </summary>
        public static bool operator ==(IntegerMediaId id1, IntegerMediaId id2)
        {
            if (ReferenceEquals(id1, null))
            {
                return ReferenceEquals(id2, null);
            }
            return id1.Equals(id2);
        }

        public static bool operator !=(IntegerMediaId id1, IntegerMediaId id2)
        {
            if (ReferenceEquals(id1, null))
            {
                return !ReferenceEquals(id2, null);
            }
            return !id1.Equals(id2);
        }

        public override string ToString()
        {
            // Invariant culture keeps the string the same whatever the user's locale.
            return _id.ToString(CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
