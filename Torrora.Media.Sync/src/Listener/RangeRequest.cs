using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Media.Sync.Listener
{
    #region Data

    /// <summary>
    /// This class represents a byte range request from the client. It also includes
    /// information about the HTTP status code and error code if a range cannot be formed
    /// from the HTTP header.
    /// </summary>
    public class RangeRequest
    {
        #region Constructors

        private RangeRequest()
        {
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// If <see langword="true"/>, the range can never be satisfied. If <see langword="false"/>, 
        /// a serious error occured.
        /// </summary>
        public bool IsUnsatisfiableRange { get; private set; }

        /// <summary>
        /// If <see langword="true"/>, the range header is invalid and the full stream should be looked at. 
        /// </summary>
        public bool IsInvalidRequest { get; private set; }

        /// <summary>
        /// If <see langword="true"/>, the full media stream has been requested via HTTP GET. 
        /// </summary>
        public bool IsFullStreamRequested { get; private set; }

        /// <summary>
        /// If <see langword="true"/>, the byte range has been requested, both the start and the end point is known.
        /// </summary>
        public bool IsRangeRequested { get; private set; }

        /// <summary>
        /// If <see langword="true"/>, an "open" range has been requested, that is only the start position is known.
        /// The end position is inferenced from the length of the stream.
        /// </summary>
        public bool IsOpenRangeRequested { get; private set; }

        /// <summary>
        /// Gets the requested range's start position. The start position is 0 based.
        /// </summary>
        public long RangeStartPosition { get; private set; }

        /// <summary>
        /// Gets the requested range's end position. The end position is inclusive with the range.
        /// That is the end position+1 gives the exclusive end position.
        /// </summary>
        public long RangeEndPosition { get; private set; }

        /// <summary>
        /// Returns <see langword="true"/> if the last n bytes of the media stream is requested, or <see langword="false"/> otherwise.
        /// </summary>
        public bool IsTailRequested { get; private set; }

        /// <summary>
        /// Gets the length of the tail.
        /// </summary>
        public long TailLength { get; private set; }

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// Returns an instance of <see cref="RangeRequest"/> that represents full stream request.
        /// </summary>
        /// <returns></returns>
        public static RangeRequest GetFullStreamRequest()
        {
            return new RangeRequest { IsFullStreamRequested = true };
        }

        /// <summary>
        /// Converts from the byte-range specifier to the requestion parameters into an instance of
        /// <see cref="RangeRequest"/> class. The format of <paramref name="rangeFromHttpHeader"/>
        /// can be one of the HTTP specified formats: the last_n, last_nt, first_pf, and so on.
        /// </summary>
        /// <param name="rangeFromHttpHeader">The byte-range specifier in the HTTP header.</param>
        /// <returns></returns>
        [NoThrow]
        public static RangeRequest FromHttpHeader(string rangeFromHttpHeader)
        {
            RangeRequest request = new RangeRequest();

            long startPosition;
            long endPosition;
            long tailLength;
            HttpStatusCode errorCode;
            RangeType rangeType;

            // Each range shape sets exactly one flag; the position fields stay 0 for shapes that
            // do not use them.
            if (TryComputeRange(rangeFromHttpHeader, out rangeType, out startPosition,
                out endPosition, out tailLength, out errorCode))
            {
                switch (rangeType)
                {
                    case RangeType.Tail:
                        request.TailLength = tailLength;
                        request.IsTailRequested = true;
                        break;
                    case RangeType.Explicit:
                        request.RangeStartPosition = startPosition;
                        request.RangeEndPosition = endPosition;
                        request.IsRangeRequested = true;
                        break;
                    case RangeType.StartOnly:
                        request.RangeStartPosition = startPosition;
                        request.IsOpenRangeRequested = true;
                        break;
                }
            }
            else
            {
                // A failed parse with 416 marks the range as unsatisfiable, with 200 it falls back
                // to the full stream, and anything else is treated as an invalid request.
                if (errorCode == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    // syntax is correct by cannot form a range to satisfy the request.
                    request.IsUnsatisfiableRange = true;
                }
                else if (errorCode == HttpStatusCode.OK)
                {
                    // TryComputeRange reports 200 on failure for a null header, a comma-separated
                    // list, a header the pattern does not match, or an explicit range whose end is
                    // before its start, so all of these serve the whole stream.
                    request.IsFullStreamRequested = true;
                }
                else
                {
                    // syntax of range specifier is invalid.
                    request.IsInvalidRequest = true;
                }
            }

            return request;
        }

        /// <summary>
        /// Returns the starting position given the length of the stream.
        /// </summary>
        /// <param name="totalLength">The length of the stream in bytes.</param>
        /// <returns>The tail's starting position.</returns>
        public long GetTailStartPosition(long totalLength)
        {
            // This is only valid for tail requests, so callers must check IsTailRequested first.
            Validate.AssertIsTrue<InvalidOperationException>(IsTailRequested);
            Validate.ParamNonNegative(totalLength, "totalLength");

            // A tail longer than the stream is clamped to start at 0. For example, a stream of 500
            // bytes with a tail of 800 gives 0, and a tail of 100 gives 400.
            return Math.Max(0, totalLength - TailLength);
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Tries to compute the byte range within a <paramref name="range"/> given, 
        /// returns <see langword="true"/> if the range was computed successfully, or 
        /// <see langword="false"/> otherwise along with an appropriate <paramref name="errorCode"/>.
        /// </summary>
        /// <param name="range">The byte range in the format specified by the HTTP specification.</param>
        /// <param name="rangeType">The type of the range parsed from <paramref name="range"/></param>
        /// <param name="startPosition">The starting position of the range requested, 
        /// if successful, or 0 otherwise.</param>
        /// <param name="endPosition">The ending position of the range requested, 
        /// if successful, or 0 otherwise.</param>
        /// <param name="tailLength">The length of the tail to compute (applicable when
        /// <paramref name="rangeType"/> is <see cref="RangeType.Tail"/>).</param>
        /// <param name="errorCode">The HTTP error code to be returned.</param>
        /// <returns><see langword="true"/> if we can satisfy the request, or <see langword="false"/> otherwise.</returns>
        public static bool TryComputeRange(string range, out RangeType rangeType, out long startPosition,
            out long endPosition, out long tailLength, out HttpStatusCode errorCode)
        {
            bool result = false;

            startPosition = 0;
            endPosition = 0;
            tailLength = 0;

            rangeType = RangeType.None;

            // A comma means a list of several ranges, which is not handled, so it is reported like
            // a missing header, as a full stream with status 200.
            if (range == null || range.Contains(","))
            {
                // multipart is not supported yet
                // There was no byte range specified.
                errorCode = HttpStatusCode.OK;
                return false;
            }

            errorCode = HttpStatusCode.OK;

            // Both numbers are optional in the pattern, so "bytes=-" matches but fills neither
            // group, and the method returns false with 200.
            Regex regEx = new Regex("^\\s*bytes=(?<start>\\d+)?-(?<end>\\d+)?\\s*$",
                RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);

            Match match = regEx.Match(range);
            if (match.Success)
            {
                Group group;

                group = match.Groups["start"];

                Group groupEnd = match.Groups["end"];
                if (group.Success && group.Length > 0 &&
                    groupEnd.Success && groupEnd.Length > 0)
                {
                    rangeType = RangeType.Explicit;
                    if (long.TryParse(group.Value, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out startPosition))
                    {
                        // The pattern only allows digits, so a TryParse failure here means the
                        // value overflowed a long. That case is reported as 416.
                        result = long.TryParse(groupEnd.Value, NumberStyles.Integer,
                            CultureInfo.InvariantCulture, out endPosition);

                        Validate.AssertIsTrue<InvalidOperationException>(endPosition >= 0);
                    }

                    Validate.AssertIsTrue<InvalidOperationException>(startPosition >= 0);

                    if (!result)
                    {
                        errorCode = HttpStatusCode.RequestedRangeNotSatisfiable;
                    }

                    // A reversed range such as "bytes=9-3" fails with 200 and is served as the
                    // full stream, not rejected.
                    if (endPosition < startPosition)
                    {
                        result = false;
                        errorCode = HttpStatusCode.OK;
                    }
                }
                else if (group.Success && group.Length > 0)
                {
                    // the range header looks like: first_pf 
                    rangeType = RangeType.StartOnly;
                    // An open range such as "bytes=100-" runs to the end of the stream, and its
                    // end is worked out later from the stream length.
                    result = long.TryParse(group.Value, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out startPosition);

                    if (!result)
                    {
                        errorCode = HttpStatusCode.RequestedRangeNotSatisfiable;
                    }

                    Validate.AssertIsTrue<InvalidOperationException>(startPosition >= 0);
                }
                else if (groupEnd.Success && groupEnd.Length > 0)
                {
                    // the range header looks like: last_nt
                    rangeType = RangeType.Tail;
                    result = long.TryParse(groupEnd.Value, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out tailLength);

                    if (!result)
                    {
                        errorCode = HttpStatusCode.RequestedRangeNotSatisfiable;
                    }
                    else if (tailLength < 1)
                    {
                        errorCode = HttpStatusCode.RequestedRangeNotSatisfiable;
                    }

                    Validate.AssertIsTrue<InvalidOperationException>(tailLength >= 0);
                }
            }

            return result;
        }

        #endregion // Private Methods
    }

    #endregion // Data
}
