/*
 * Lists the HTTP header names used with the mobile media server, mixing standard headers with
 * x-mediasync extension headers, plus CurrentProtocolVersion built from 6.0.2. Header names are
 * case-insensitive in HTTP, so the mixed casing here does not change how a conforming parser
 * matches them.
 */
#region Using Directives

using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Attributes;

#endregion

namespace Torrora.Application.Utilities.Constants
{
	[CoverageExclude]
	public static class MobileMediaServerHeaders
	{
		public const string ContentMd5 = "Content-MD5";
		public const string ClientId = "x-mediasync-client-id";
		public const string ClientAuth = "x-mediasync-client-auth";
		public const string AcceptEncoding = "Accept-Encoding";
		public const string ContentEncoding = "Content-Encoding";
		public const string IfNotMatchHeader = "If-Not-Match";
		public const string ArtIdHeader = "x-mediasync-artid";
		public const string ArtReload = "x-mediasync-artreload";
		public const string ArtCacheSize = "x-mediasync-albumart-length";
		public const string AlbumId = "x-mediasync-albumart-id";
		public const string LibraryChecksumHeader = "x-mediasync-library-checksum";
		public const string LibraryChecksumReturnHeader = "x-mediasync-library-update";
		public const string RemoteMediaPath = "x-mediasync-remotemediapath";
		public const string SupportedHeader = "x-mediasync-supportedprotocolversions";
		public const string RangeHeader = "Range";
		public const string HasIncremental = "x-mediasync-hasincremental";
		public const string IncrementalWithIndex = "x-mediasync-incrementalwithindex";

		/// <summary>
		/// Created at run time when the class is first used, unlike the const header names, so its
		/// value is not copied into calling assemblies.
		/// </summary>
		public static readonly VersionInfo CurrentProtocolVersion = new VersionInfo("6.0.2");
	}
}
