/*
 * Parses a dotted version string into four non-negative integer fields, then compares, equates and
 * formats versions by those fields. The constructor splits the text on dots, parses up to four
 * segments and builds a fixed four-part string that ToString returns and GetHashCode hashes.
 * CompareTo orders field by field. Equals and all six operators go through it, the operators via a
 * null-safe static helper. Parse failures surface as VersionInfoException.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// A class to help encapsulate version details
    /// </summary>
    public sealed class VersionInfo : IComparable<VersionInfo>
    {
        const string VersionFormat = "{0}.{1}.{2}.{3}";

        /// <summary>
        /// Segments absent from the input keep the default 0; parsed values are never negative,
        /// since NumberStyles.None rejects a sign.
        /// </summary>
        readonly int _majorVersion;
        readonly int _minorVersion;
        readonly int _majorRevision;
        readonly int _minorRevision;
        readonly string _versionString;

        /// <summary>
        /// Create a representation of "0.0.0.0"
        /// </summary>
        public VersionInfo()
            : this(null)
        {
        }

        /// <summary>
        /// Create an instance of <see cref="VersionInfo"/> based on a version string
        /// </summary>
        /// <param name="version">A version string</param>
        public VersionInfo([CanBeNull] string version)
            : this(version, false)
        {
        }

        /// <summary>
        /// Create an instance of <see cref="VersionInfo"/> based on a version string
        /// </summary>
        /// <param name="version">A version string</param>
        /// <param name="ignoreMinorRevision">If True, then do not include parsing the minor revision number.</param>
        public VersionInfo([CanBeNull] string version, bool ignoreMinorRevision)
        {
            if (string.IsNullOrEmpty(version))
            {
                version = "0";
            }
            // At most five pieces: everything after the fourth dot lands in the fifth piece, which
            // no case reads, so "1.2.3.4.5.6" parses as 1.2.3.4.
            string[] arrTmp = version.Split(__dotChar, 5);
                
            for (int i = 0; i < arrTmp.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        ParseVersion(arrTmp[0], out _majorVersion);
                        break;
                    case 1:
                        ParseVersion(arrTmp[1], out _minorVersion);
                        break;
                    case 2:
                        ParseVersion(arrTmp[2], out _majorRevision);
                        break;
                    case 3:
                        // When ignoreMinorRevision is set, the fourth segment is neither parsed
                        // nor checked, so "1.2.3.x" succeeds as 1.2.3.0.
                        if (!ignoreMinorRevision)
                        {
                            ParseVersion(arrTmp[3], out _minorRevision);
                        }
                        break;
                }
            }
            try
            {
                // The invariant culture keeps the text independent of machine number settings;
                // GetHashCode and the equality check in CompareTo use this string.
                _versionString = string.Format(CultureInfo.InvariantCulture,
                    VersionFormat, _majorVersion, _minorVersion, _majorRevision, _minorRevision);
            }
            catch (Exception ex)
            {
                throw new VersionInfoException(string.Format("Failed to create VersionInfo from version string: {0}",
                    version), ex);
            }
        }

        /// <summary>
        /// NumberStyles.None accepts digits only: a sign, whitespace, an empty segment as in
        /// "1..2", or a value above int.MaxValue throws, rewrapped as VersionInfoException naming
        /// the segment.
        /// </summary>
        static  void ParseVersion(string numberSegment, out int value)
        {
            try
            {
                value = int.Parse(numberSegment, NumberStyles.None, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new VersionInfoException(string.Format("Failed to parse number segment for version string: {0}", numberSegment), ex);
            }
        }

        /// <summary>
        /// Fourth segment; 0 when it is absent or when ignoreMinorRevision was set.
        /// </summary>
        public int MinorRevision
        {
            get
            {
                return (_minorRevision);
            }
        }

        public int MajorRevision
        {
            get
            {
                return (_majorRevision);
            }
        }

        public int MinorVersion
        {
            get
            {
                return (_minorVersion);
            }
        }

        public int MajorVersion
        {
            get
            {
                return (_majorVersion);
            }
        }

        public override string ToString()
        {
            return _versionString;
        }

        public string CondensedVersion()
        {
            if (_majorRevision > 0)
            {
                return string.Format("{0}.{1}.{2}",
                    _majorVersion, _minorVersion, _majorRevision);
            }
            return string.Format("{0}.{1}",
                _majorVersion, _minorVersion);
        }

        #region IComparable<VersionInfo> Members

        public int CompareTo(VersionInfo other)
        {
            // Are we getting compared to null?
            if (ReferenceEquals(other, null))
            {
                // A null argument sorts below every instance.
                return 1;
            }

            // Are we greater than other?
            if (_majorVersion > other._majorVersion)
            {
                return 1;
            }
            // Are we less than other?
            if (_majorVersion < other._majorVersion)
            {
                return -1;
            }
            // Are we greater than other?
            if (_minorVersion > other._minorVersion)
            {
                return 1;
            }
            // Are we less than other?
            if (_minorVersion < other._minorVersion)
            {
                return -1;
            }
            // Are we greater than other?
            if (_majorRevision > other._majorRevision)
            {
                return 1;
            }
            // Are we less than other?
            if (_majorRevision < other._majorRevision)
            {
                return -1;
            }
            // Are we greater than other?
            if (_minorRevision > other._minorRevision)
            {
                return 1;
            }
            // Are we less than other?
            if (_minorRevision < other._minorRevision)
            {
                return -1;
            }
            // We're equal
            Validate.AssertIsTrue<InvalidOperationException>(_versionString == other._versionString);

            // Reached only when all four fields match; the check above throws
            // InvalidOperationException if the formatted strings still differ.
            return 0;
        }

        #endregion IComparable<VersionInfo> Members

        #region Overrides Members

        public override bool Equals(object other)
        {
            // Null or any non-VersionInfo object is unequal; otherwise equality means all four
            // fields match.
            var otherVersionInfo = other as VersionInfo;
            if (otherVersionInfo == null)
            {
                return false;
            }
            return CompareTo(otherVersionInfo) == 0;
        }

        public override int GetHashCode()
        {
            // The string depends only on the four fields, so instances that Equals treats as equal
            // hash alike.
            return _versionString.GetHashCode();
        }
        #endregion Overrides Members

        #region VersionInfo Methods
        /// <summary>
        /// Null-safe ordering for the operators: two nulls are equal, a null first operand is less,
        /// and a null second operand reaches CompareTo, which returns 1.
        /// </summary>
        static int Compare(VersionInfo first, VersionInfo second)
        {
            if (ReferenceEquals(first, null))
            {
                if (ReferenceEquals(second, null))
                {
                    return 0;
                }
                return -1;
            }
            return first.CompareTo(second);
        }

        #endregion VersionInfo

        #region Operator Overloading

        public static bool operator >(VersionInfo first, VersionInfo second)
        {
            return Compare(first, second) > 0;
        }
        public static bool operator <(VersionInfo first, VersionInfo second)
        {
            return Compare(first, second) < 0;
        }
        public static bool operator ==(VersionInfo first, VersionInfo second)
        {
            // Two null operands compare equal, so comparing a variable with null this way does not
            // throw.
            return Compare(first, second) == 0;
        }
        public static bool operator !=(VersionInfo first, VersionInfo second)
        {
            // Negates == instead of repeating the comparison, which keeps the two operators
            // consistent.
            return !(first == second);
        }
        public static bool operator >=(VersionInfo first, VersionInfo second)
        {
            return Compare(first, second) >= 0;
        }
        public static bool operator <=(VersionInfo first, VersionInfo second)
        {
            return Compare(first, second) <= 0;
        }
        #endregion Operator Overloading
        /// <summary>
        /// Static initializers run before any instance constructor, so the split separator is
        /// always set by the time parsing starts.
        /// </summary>
        private static readonly char[] __dotChar = new[] { '.' };
    }

    /// <summary>
    /// Thrown for segment parse and formatting failures, with the original exception kept as the
    /// inner exception.
    /// </summary>
    public class VersionInfoException : Exception
    {
        public VersionInfoException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
