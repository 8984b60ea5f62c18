/*
 * Java-compatible string helpers: a case-insensitive variant of Java's string hash, a lowercase
 * conversion using the same character rules, conversion between Java-style URIs and folder paths
 * under a drive root, and a UTF-8 byte count sized for a two-byte length field. GetJavaUri picks
 * the part of a path's URI selected by JavaUriString and escapes ampersands before returning it.
 */
using System;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem
{
    public class JavaStringUtilities
    {
        public enum JavaUriString
        {
            Host,
            LocalPath,
            AbsolutePath,
            PathAndQuery,
            /// <summary>
            /// Shares its value with Uri, so both names select the same case in GetJavaUri.
            /// </summary>
            RelativeToDrive,
            Query,
            // The drive-relative path without URI escaping (the media format part's thumbnail files, Torrora.Media.Format).
            RelativePathUnencoded,
            // The drive-relative URI (the media sync engine's thumbnail files, Torrora.Media.Sync).
            Uri = RelativeToDrive
        }

        // Java String methods

        public static int GetHashCode(string path)
        {
            return GetHashCode(path, 0, path.Length);
        }

        /// <summary>
        /// Applies Java's String.hashCode recurrence to lowercased characters from fromIndex up to
        /// but not including toIndex. For "Ab", 'a' gives 97, then 31*97 + 'b' (98) gives 3105.
        /// ASCII capitals are lowered by adding 32, other characters from 128 up go through
        /// JavaCharacterUtilities, and overflow wraps as in Java under the default unchecked
        /// context.
        /// </summary>
        public static int GetHashCode(string path, int fromIndex, int toIndex)
        {
            var h = 0;

            for (int i = fromIndex; i < toIndex; i++)
            {
                char val = path.Substring(i, 1)[0];
                if (val < 128)
                {
                    if (val >= 'A' && val <= 'Z')
                    {
                        val = (char)(val + ('a' - 'A'));
                    }
                }
                else
                {
                    val = JavaCharacterUtilities.ToLowerCaseInvariant(val);
                }

                h = 31 * h + val;
            }

            return h;
        }

        /// <summary>
        /// Lowers each character the same way GetHashCode does, so strings that are equal after
        /// this call hash alike; an empty input returns an empty string.
        /// </summary>
        public static string ToLowerInvariant(string stringToLower)
        {
            string toInsert = "";

            foreach (var c in stringToLower)
            {
                char convertedChar = c;
                if (c < 128)
                {
                    if (c >= 'A' && c <= 'Z')
                    {
                        convertedChar = (char)(c + ('a' - 'A'));
                    }
                }
                else
                {
                    convertedChar = JavaCharacterUtilities.ToLowerCaseInvariant(c);
                }
                toInsert = toInsert.Insert(toInsert.Length, convertedChar.ToString());
            }

            return toInsert;
        }

        /// <summary>
        /// Strips one leading and one trailing slash and turns the rest into a backslash path under
        /// driveRoot. For example, "/a/b/" becomes "a\b". An absolute URI contributes only its
        /// path.
        /// </summary>
        public static IFolderPath GetFolderPathFromJavaUri(string folderPath, IFolderPath driveRoot)
        {
            var javaUri = new Uri(folderPath, UriKind.RelativeOrAbsolute);

            // Only an absolute URI is unescaped; a relative one keeps any percent escapes as they
            // are.
            folderPath = javaUri.IsAbsoluteUri ? Uri.UnescapeDataString(javaUri.AbsolutePath) : folderPath;

            folderPath = folderPath.EndsWith("/") ? folderPath.Substring(0, folderPath.Length - 1) : folderPath;

            folderPath = folderPath.StartsWith("/") ? folderPath.Substring(1) : folderPath;

            folderPath = folderPath.Replace("/", "\\");

            return driveRoot.Combine<IFolderPath>(folderPath);
        }

        public static string GetJavaUri(IFullPath fullPath, JavaUriString requestedStringProperty)
        {
            string requestedUri = "";
            // The Uri constructor needs an absolute path and throws UriFormatException for a
            // relative one.
            Uri truncatedUri = new Uri(fullPath.OriginalPath);

            switch(requestedStringProperty)
            {
                case JavaUriString.Host:
                    requestedUri = truncatedUri.Host;
                    break;

                case JavaUriString.LocalPath:
                    requestedUri = truncatedUri.LocalPath;
                    // Here existence on disk decides the trailing separator, while RelativeToDrive
                    // goes by the path's type.
                    if (fullPath.IsFolderExists)
                    {
                        requestedUri += @"\";
                    }
                    break;

                case JavaUriString.AbsolutePath:
                    requestedUri = truncatedUri.AbsolutePath;
                    if (fullPath.IsFolderExists)
                    {
                        requestedUri = requestedUri.EndsWith("/") ? requestedUri : requestedUri + "/";
                    }
                    break;

                case JavaUriString.PathAndQuery:
                    requestedUri = truncatedUri.PathAndQuery;
                    break;

                case JavaUriString.RelativeToDrive:
                    string upperDriveRootPath = fullPath.Volume.RootFolder.OriginalPath;
                    Uri upperDriveUri = new System.Uri(upperDriveRootPath);
                    // The result is relative to the volume root and gets a leading slash, so a
                    // file directly under the root becomes "/name".
                    requestedUri = (upperDriveUri.MakeRelativeUri(truncatedUri)).ToString();
                    requestedUri = @"/" + requestedUri;
                    if (typeof(IFolderPath).IsAssignableFrom(fullPath.GetType()))
                    {
                        requestedUri = requestedUri.EndsWith("/") ? requestedUri : requestedUri + "/";
                    }
                    break;

                case JavaUriString.Query:
                    requestedUri = truncatedUri.Query;
                    break;

                case JavaUriString.RelativePathUnencoded:
                    // Returns before the ampersand escaping, and the unescape also turns the %26
                    // added by the inner call back into &.
                    return Uri.UnescapeDataString(GetJavaUri(fullPath, JavaUriString.RelativeToDrive));

            }

            // An unlisted value leaves the empty string.
            return GetEscapedJavaUri(requestedUri);
        }

        private static string GetEscapedJavaUri(string uri)
        {
            // Only & is escaped: a Query of "?a=1&b=2" becomes "?a=1%26b=2".
            uri = uri.Replace("&", "%26");
            return uri;
        }

        public static short GetByteCount(string str)
        {
            var byteCount = System.Text.Encoding.UTF8.GetByteCount(str);
            // A count above 32767 would wrap negative in the short cast, so it is checked against
            // 0..short.MaxValue first.
            Validate.ParamWithinRange(byteCount, 0, short.MaxValue, "byteCount");
            return (short)byteCount;
        }
    }
}
