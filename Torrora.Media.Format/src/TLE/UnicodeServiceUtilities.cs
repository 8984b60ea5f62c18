using System;
using global::System.Collections;
using global::System.Text;
using global::System.IO;
namespace Torrora.Media.Format.TLE
{
    /// <summary>
    /// Static helpers for choosing a text encoding, reading and writing encoded strings, and coding
    /// strings with a byte order mark for the device data protocol.
    /// </summary>
    public sealed class UnicodeServiceUtilities: UnicodeServiceConstants
    {
        private static readonly UnicodeServiceProvider _defaultUnicodeServiceProvider =
            new DefaultUnicodeServiceProvider();

        /// <summary>
        /// Knows exactly two encodings, UTF-8 and UTF-16BE; the byte codes and the names arrays
        /// below are matched by index.
        /// </summary>
        private sealed class DefaultUnicodeServiceProvider: UnicodeServiceProvider
        {
            private static readonly byte[] _definedSerializationEncodingsBytes = new byte[]
               {
                  UTF_8,
                  UTF_16BE
               };

            /// <summary>
            /// Each name ends in a carriage return, so callers comparing names against S_UTF_8 or
            /// S_UTF_16BE depend on how those constants are written.
            /// </summary>
            private static readonly string[] _definedSerializationEncodingsNames = new string[]
               {
                  "UTF-8\r", //UTF_8
                  "UTF-16BE\r"  //UTF_16BE
               };

            private byte[] _defaultSupportedEncodings;

            /// <summary>
            /// Lazily fills the supported list and rebuilds it if it was ever left null or empty;
            /// the lock keeps two threads from racing on the first fill.
            /// </summary>
            public byte[] getSupportedEncodings()
            {
                lock (this)
                {
                    if (_defaultSupportedEncodings == null ||
                        _defaultSupportedEncodings.Length == 0)
                    {
                        _defaultSupportedEncodings = new byte[]
                            {
                                UTF_8,
                                UTF_16BE
                            };
                    }
                    return _defaultSupportedEncodings;
                }
            }

            /// <summary>
            /// Returns the first encoding, in client order, that the host also lists and this
            /// provider supports, unless the preferred encoding is also common, which wins at once.
            /// UNDEFINED when either list is null or empty or nothing matches.
            /// </summary>
            public byte resolveEncoding(byte[] clientServiceEncodings,
                                        byte[] hostServiceEncodings)
            {
                if (hostServiceEncodings == null ||
                    hostServiceEncodings.Length == 0 ||
                    clientServiceEncodings == null ||
                    clientServiceEncodings.Length == 0)
                {
                    return UNDEFINED;
                }
                byte preferredEncoding = UnicodeServiceUtilities.getPreferredEncoding();
                byte result = UNDEFINED;
                // This check runs outside the lock, so getSupportedEncodings is called to fill the
                // cache under its own lock.
                if (_defaultSupportedEncodings == null)
                {
                    _defaultSupportedEncodings = getSupportedEncodings();
                    if (_defaultSupportedEncodings == null)
                    {
                        return UNDEFINED;
                    }
                }

                for (int clientEncodingIndex = 0;
                    clientEncodingIndex < clientServiceEncodings.Length;
                    clientEncodingIndex++)
                {
                    for (int hostEncodingIndex = 0;
                        hostEncodingIndex < hostServiceEncodings.Length;
                        hostEncodingIndex++)
                    {
                        if (hostServiceEncodings[hostEncodingIndex] ==
                            clientServiceEncodings[clientEncodingIndex])
                        {
                            int supportedEncindex = 0;
                            for (; supportedEncindex < _defaultSupportedEncodings.Length;
                                supportedEncindex++)
                            {
                                if (_defaultSupportedEncodings[supportedEncindex] ==
                                    clientServiceEncodings[clientEncodingIndex])
                                {
                                    break;
                                }
                            }
                            if (supportedEncindex < _defaultSupportedEncodings.Length)
                            {
                                // Keep the earliest match so a later common encoding does not
                                // override it unless it is the preferred one.
                                if (result == UNDEFINED)
                                {
                                    result = clientServiceEncodings[clientEncodingIndex];
                                }
                                if (preferredEncoding ==
                                    clientServiceEncodings[clientEncodingIndex] &&
                                    preferredEncoding != UNDEFINED)
                                {
                                    result = preferredEncoding;
                                    return result;
                                }
                            }
                        }
                    }
                }
                return result;
            }

            public string getEncoding(byte encodingType)
            {
                for (int index = 0;
                    index < _definedSerializationEncodingsBytes.Length;
                    index++)
                {
                    if (encodingType == _definedSerializationEncodingsBytes[index])
                    {
                        return _definedSerializationEncodingsNames[index];
                    }
                }
                return string.Empty;
            }

            /// <summary>
            /// Matches by prefix, ignoring case, so "utf-8" finds "UTF-8\r"; an empty string
            /// matches the first entry.
            /// </summary>
            public byte getEncoding(string encodingType)
            {
                if (encodingType != null)
                {
                    for (int index = 0;
                        index < _definedSerializationEncodingsBytes.Length;
                        index++)
                    {
                        if (_definedSerializationEncodingsNames[index].StartsWith(encodingType,
                                                                                  StringComparison.
                                                                                      InvariantCultureIgnoreCase))
                        {
                            return _definedSerializationEncodingsBytes[index];
                        }
                    }
                }

                return UNDEFINED; // The encoding was not recognized.
            }
        }

        public static UnicodeServiceProvider getUnicodeServiceProvider()
        {
            return _defaultUnicodeServiceProvider;
        }

        public static byte[] getSupportedEncodings()
        {
           lock(_defaultUnicodeServiceProvider )
           {
                return _defaultUnicodeServiceProvider.getSupportedEncodings();
            }
        }

        public static byte resolveEncoding(byte[] supportedEncodings,
                                           byte[] encodingsToDecideAgainst)
        {
            return _defaultUnicodeServiceProvider.resolveEncoding(supportedEncodings,
                                                                  encodingsToDecideAgainst);
        }

        public static byte resolveEncoding(byte[] encodingsToDecideAgainst)
        {
            return _defaultUnicodeServiceProvider.resolveEncoding(getSupportedEncodings(),
                                                                  encodingsToDecideAgainst);
        }

        /// <summary>
        /// Clears the future-data flag 0x80 and, for the hint values 0x10 to 0x40, the hint bits,
        /// leaving the bare encoding code to look up. Returns an empty string when the code is
        /// unknown.
        /// </summary>
        public static string getEncoding(byte encodingType)
        {
            if ((encodingType & 0x80) == 0x80)
            {
                encodingType &= 0x7F;
            }
            switch ((byte)(encodingType & HINTS_MASK))
            {
                case 0x10:
                case 0x20:
                case 0x30:
                case 0x40:
                    encodingType &= (byte)~HINTS_MASK;
                    break;
            }
            return _defaultUnicodeServiceProvider.getEncoding(encodingType);
        }

        public static byte getEncoding(string encodingType)
        {
            return _defaultUnicodeServiceProvider.getEncoding(encodingType);
        }

        public static System.Text.Encoding GetTextEncoding(string encodingType)
        {
            switch (encodingType)
            {
                case S_UTF_8:
                    return new UTF8Encoding(true, true);

                case S_UTF_16BE:
                    return new UnicodeEncoding(true, true, true);

                default:
                    throw new ArgumentOutOfRangeException("encodingType");
            }
        }

        public static byte getPreferredEncoding()
        {
            return UTF_8;
        }
        

        /// <summary>
        /// Returns null when the length is below 1 or the range runs past the buffer. With encoded
        /// set, the first byte of the range is a service config byte holding the encoding and
        /// flags, and it is not part of the text.
        /// </summary>
        public static string readString(byte[] dataBuffer, int readPosition, int lengthToRead, bool encoded)
        {
            if (lengthToRead < 1 || readPosition + lengthToRead > dataBuffer.Length)
            {
                return null;
            }

            string encodingType;
            if (encoded)
            {
                // Obtain the encoding from first byte
                byte serviceConfig = dataBuffer[readPosition++];
                lengthToRead--;
                if ((serviceConfig & 0x80) == 0x80 /*FUTURE_DATA*/)
                {
                    // Skip only future data ensuring that current service's data was not corrupted
                    int skippedLength = detectFutureData(dataBuffer, (readPosition - 1), (lengthToRead + 1));
                    // A skip equal to or larger than what is left would leave no text, so that
                    // case is treated as corrupt service data.
                    if (skippedLength >= 0 && skippedLength < lengthToRead)
                    {
                        readPosition += skippedLength;
                        lengthToRead -= skippedLength;
                    }
                    else
                    {
                        // Error in service data
                        return string.Empty;
                    }
                }
                encodingType = getEncoding(serviceConfig);
                // An unknown encoding becomes an empty string, which GetTextEncoding rejects with
                // ArgumentOutOfRangeException.
                if (string.IsNullOrEmpty(encodingType))
                {
                    encodingType = string.Empty;
                }
            }
            else
            {
                // Do not read trailing '0' as meaningful data
                if (dataBuffer[readPosition+lengthToRead-1] == 0)
                {
                    lengthToRead--;
                }
                encodingType = UnicodeServiceConstants.DEFAULT_SERVICE_ENCODING;
            }

            System.Text.Encoding encoding = GetTextEncoding(encodingType);
            // The StreamReader may pick up a BOM at the start of the bytes and use it over the
            // given encoding.
            using (MemoryStream memories = new MemoryStream(dataBuffer, readPosition, lengthToRead))
            {
                using (StreamReader reader = new StreamReader(memories, encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Because both encodings are built with a BOM, the returned bytes start with one (EF BB BF
        /// for UTF-8, FE FF for UTF-16BE), even for an empty message once flushed.
        /// </summary>
        public static byte[] GetBytes(string message, string encodingName)
        {
            System.Text.Encoding encoding = GetTextEncoding(encodingName);
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream, encoding))
                {
                    writer.Write(message);
                    writer.Flush();
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Codes a substring of the given string and writes the result into the
        /// given byte array.</p>
        /// 
        /// <p>This method applies the following steps to code a character sequence:</p>
        ///
        /// <ol>
        ///   <li><p>Check whether BOM can be omitted.</p>
        ///
        ///   <p>This step examines whether all the characters in the given character
        ///   sequence can be sent without BOM, in which case this method does not code
        ///   BOM.</p>
        ///
        ///   <p>This step does not code BOM in either of the following cases:</p>
        ///
        ///   <ul>
        ///     <li>No characters are coded.</li>
        ///     <li>It is known that BOM can be omitted because the character sequence
        ///     consists solely of the Latin-1 characters.</li>
        ///     <li>BOM is explicitly requested to be omitted.</li>
        ///     <li>The given character sequence may be coded into UTF-16BE without
        ///     BOM.</li>
        ///   </ul></li>
        ///
        ///   <li><p>Determine which standard encoding of Unicode (UTF-8, UTF-16BE, or
        ///   UTF-16LE) is to be used.</p>
        ///
        ///   <p>This step determines the number of bytes needed to code BOM in each
        ///   standard encoding (including the cases where BOM is not to be coded) and
        ///   selects the standard encoding that requires the smallest number of
        ///   bytes.</p></li>
        ///
        ///   <li><p>Code BOM using the standard encoding selected by the previous
        ///   step.</p></li>
        /// </ol>
        ///
        /// <p>Although this method can omit BOM in some cases, it is generally
        /// preferable to code BOM to identify the standard encoding of Unicode when
        /// the string is sent out. This method omits BOM only when it is defined as
        /// optional in association with a specific extension.</p>
        ///
        /// <p>If a low surrogate appears at the immediate beginning of the range
        /// (<code>srcBegin</code> through <code>srcEnd</code> - 1) that is to be
        /// coded, this method checks the immediately preceing character. It ignores
        /// the low surrogate and handles it as part of a surrogate pair and a single
        /// character in the same manner as Unicode if the immediately preceding
        /// character is a high surrogate. Otherwise, this method treats the low
        /// surrogate as an independent, regular character.</p>
        /// 
        /// <p>See the description for the methods with the same names in the JLE API
        /// for further details.</p>
        /// 
        /// </summary>
        /// 
        /// <param name="src">The character sequence to be coded.</param>
        /// 
        /// <param name="srcBegin">The index of the first character in the string to
        /// be coded.</param>
        /// 
        /// <param name="srcEnd">The exclusive index of the last character in the
        /// string to be coded.</param>
        /// 
        /// <param name="dst">The byte array into the code is written.</param>
        /// 
        /// <param name="dstBegin">The index of the first byte in the byte array into
        /// which the BOM to be written.</param>
        /// 
        /// <returns>The number of bytes that has been written into the byte array
        /// <code>dst</code>.</returns>
        public static int CodeBOM(string src, int srcBegin, int srcEnd, byte[] dst, int dstBegin)
        {
            if (dst == null)
            {
                throw new ArgumentNullException("dst");
            }
            if (srcBegin < 0)
            {
                throw new ArgumentOutOfRangeException("srcBegin");
            }
            if (srcBegin > srcEnd)
            {
                throw new ArgumentOutOfRangeException("srcEnd");
            }
            int charLen = (srcEnd - srcBegin);
            if (dstBegin < 0)
            {
                throw new ArgumentOutOfRangeException("dstBegin");
            }
            // Worst case: two bytes per char in UTF-16BE plus the two-byte BOM, e.g. 5 chars need
            // 12 bytes. dst must hold that much even when fewer bytes get written.
            int reqLen = 2 * (charLen) + 2;
            /* 2 = BOM length */
            if (dstBegin + reqLen > dst.Length)
            {
                throw new ArgumentOutOfRangeException("dstBegin");
            }

            // An empty range writes nothing; this check comes before the src checks, so src may be
            // null here.
            if (charLen == 0)
            {
                return 0;
            }

            if (src == null)
            {
                throw new ArgumentNullException("src");
            }

            if (srcEnd > src.Length)
            {
                throw new ArgumentOutOfRangeException("srcEnd");
            }

            int index = srcBegin;

            // Check if BOM is really necessary.
            // If none of the converted characters is not in
            // Unicode block 0 (U+0000 - U+00FF), we can omit BOM,
            // because the range is identical to ISO-8859-1.

            bool latin1only = true;
            int i;
            char ch;
            // Any char at or above U+0100 does not fit in one byte, so the output needs a BOM.
            for (i = index; i < srcEnd; i++)
            {
                ch = src[i];
                if (ch >= 0x100)
                {
                    latin1only = false;
                    break;
                }
            }

            // Check if we can omit BOM by the special case.
            // If the first two source characters are 0xFE and 0xFF, we need to
            // set byte order marker BOM to avoid confusion.
            // 0xFE and 0xFF are not valid Unicode characters, and will not appear
            // in any valid Unicode text.
            char srcChar1;
            char srcChar2;
            if (srcEnd - index >= 2)
            {
                srcChar1 = src[index];
                srcChar2 = src[(index + 1)];
                // A string starting with U+00FE U+00FF would read back as a UTF-16BE BOM, so this
                // case is forced onto the BOM path.
                if (srcChar1 == 0xFE && srcChar2 == 0xFF)
                {
                    latin1only = false;
                }
            }

            int returned;
            if (latin1only)
            {
                // BOM should be omitted because there are no
                // non-latin-1 Unicode characters and it can be
                // defined as optional by the extension.
                for (; index < srcEnd; index++)
                {
                    char c = src[index];
                    // In the Latin-1 path each char becomes one byte at the same offset, so the
                    // written length equals charLen.
                    int dstIndex = dstBegin + (index - srcBegin);
                    dst[dstIndex] = (byte)c;
                }
                returned = charLen;
            }
            else
            {
                //
                // We need to decide which Unicode encoding scheme
                // to use to output our BOM.
                //
                // Check how many bytes are needed in each Unicode encodings
                // including the case where we would not output BOM at all.
                // Among the encodings that requires the least bytes,
                // we prefer to use it in this order: UTF8, UTF-16BE, and UTF-16LE.
                //
                int utf8Len = GetUTF8BOMLength(src, index, srcEnd);
                // UTF-8 is used only when strictly shorter than UTF-16BE; on a tie UTF-16BE is
                // written. UTF-16LE is never produced here.
                if (utf8Len < reqLen)
                {
                    WriteUTF8BOM(src, index, srcEnd, dst, dstBegin);
                    returned = utf8Len;
                }
                else
                {
                    int dpos = dstBegin;

                    dst[dpos++] = 0xFE;
                    dst[dpos++] = 0xFF;

                    for (; index < srcEnd; index++)
                    {
                        char c = src[index];
                        dst[dpos++] = (byte)((c >> 8) & 0x00FF);
                        dst[dpos++] = (byte)(c & 0x00FF);
                    }
                    returned = reqLen;
                }
            }
            return returned;
        }

        /// <summary>
        /// Counts the bytes WriteUTF8BOM will write, starting with 3 for the BOM. Example: "é€"
        /// gives 3 + 2 + 3 = 8.
        /// </summary>
        private static int GetUTF8BOMLength(string src, int srcIndex, int srcEnd)
        {
            int len = 3; // because of byte order marker

            int srcLeft = srcEnd - srcIndex - 1;
            while (srcLeft >= 0)
            {
                char c = src[srcIndex];
                int charLen = 1;
                if (c >= 0x80)
                {
                    if (c < 0x800)
                    {
                        charLen = 2;
                    }
                    else if (
                       c >= 0xD800 // First surrogate (high)
                       && c <= 0xDBFF // Last surrogate (high)
                       && srcLeft > 0)
                    {
                        // Check if with low surrogate
                        srcLeft--;
                        srcIndex++;
                        char sch = src[srcIndex];
                        if (sch >= 0xDC00 // First surrogate (low)
                           && sch <= 0xDFFF) // Last surrogate (low)
                        {
                            // Valid surrogate pair -> 4 bytes
                            charLen = 4;
                        }
                        else
                        {
                            /* Invalid surrogate pair */
                            charLen = 3;
                            srcLeft++;
                            srcIndex--;
                        }
                    }
                    else
                    {
                        charLen = 3;
                    }
                }

                len += charLen;
                srcLeft--;
                srcIndex++;
            }
            return len;
        }

        /// <summary>
        /// Writes the UTF-8 BOM and then the chars; dst must have room for the length
        /// GetUTF8BOMLength gives.
        /// </summary>
        private static void WriteUTF8BOM(string src, int srcIndex, int srcEnd, byte[] dst, int dstBegin)
        {
            //
            // dynamic array of bytes
            //
            int dpos = dstBegin;

            // First byte order marker.
            dst[dpos++] = 0xEF;
            dst[dpos++] = 0xBB;
            dst[dpos++] = 0xBF;

            int srcLeft = srcEnd - srcIndex - 1;
            for (; srcLeft >= 0; srcLeft--)
            {
                char c = src[srcIndex++];
                if (c < 0x80)
                {
                    dst[dpos++] = (byte)c;
                    continue;
                }
                if (c < 0x800)
                {
                    dst[dpos++] = (byte)(0xC0 | (c >> 6)); // Char length = 2
                    dst[dpos++] = (byte)(0x80 | (c & 0x3F));
                    continue;
                }
                if (c >= 0xD800 // First surrogate (high)
                   && c <= 0xDBFF // Last surrogate (high)
                   && srcLeft > 0)
                {
                    // Check if with low surrogate					
                    srcLeft--;
                    char sch = src[srcIndex++];
                    if (sch >= 0xDC00 // First surrogate (low)
                       && sch <= 0xDFFF) // Last surrogate (low)
                    {
                        // Surrogate pair -> 4 bytes
                        char[] charArray = new char[] { c, sch };
                        byte[] pair = Encoding.UTF8.GetBytes(charArray);
                        if (pair.Length != 4)
                        {
                            throw new InvalidOperationException();
                        }
                        pair.CopyTo(dst, dpos);
                        dpos += pair.Length; // No inc needed.
                        continue;
                    }
                    // Unpaired high surrogate
                    c = (char)0xFFFD; // REPLACEMENT CHARACTER
                    // Steps back so the char that failed to pair is encoded on its own, and
                    // restores srcLeft for it.
                    srcIndex--;
                    srcLeft++;
                }

                // Char length = 3
                dst[dpos++] = (byte)(0xE0 | (c >> 12));

                // Mask 00111111
                dst[dpos++] = (byte)(0x80 | ((c >> 6) & 0x003F));
                dst[dpos++] = (byte)(0x80 | (c & 0x3F));
            }
        }
        // return a positive value if future data was present. Value denoting skippable length
        // return 0 if no servie data
        // TLE 6.0 Specific!
        public static int detectFutureData(byte[] dataBuffer, int readPosition, int lengthToRead)
        {
            if (lengthToRead < 1 || readPosition + lengthToRead > dataBuffer.Length)
            {
                return 0;
            }

            byte serviceConfig = dataBuffer[readPosition++];
            lengthToRead--;
            int startAt = readPosition;
            if ((serviceConfig & 0x80) == 0x80 /*FUTURE_DATA*/)
            {
                serviceConfig &= 0x7F; // disally 0x80
                string encodingType = getEncoding(serviceConfig);
                if (!string.IsNullOrEmpty(encodingType))
                {
                    int size = readPosition + lengthToRead;
                    while (readPosition < size)
                    {
                        // Each entry is a one-byte tag, zero ending the list, followed by a length
                        // in 7-bit groups, high bit meaning more bytes follow, and then that many
                        // bytes that are skipped.
                        if (dataBuffer[readPosition++] == 0)
                        {
                            // found null string
                            return (readPosition - startAt);
                        }
                        // read numbers
                        if (readPosition < size)
                        {
                            int dynamicInt = 0;
                            int index = 0; // index of dynamic int
                            while (readPosition < size)
                            {
                                dynamicInt |= dataBuffer[readPosition++] & 0x7F;
                                if ((dataBuffer[readPosition - 1] & 0x80) == 0)
                                {
                                    // end of dynamic int
                                    readPosition += dynamicInt;
                                    break;
                                }
                                index++;
                                // Allows up to five groups and no more than 32 bits in the value;
                                // anything longer forces the error result.
                                if (index > 4 || (index == 4 && (dynamicInt & 0x0E000000) != 0))
                                {
                                    readPosition = size + 1; // > til eventuel fejlkode
                                    break;
                                }
                                dynamicInt <<= 7;
                            }
                        }
                    }
                    if ((size - readPosition) >= 0)
                    {
                        // no null found
                        return 0;
                    }
                    else
                    {
                        return -1; // error code
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Writes a two-byte big-endian length and then modified UTF-8: U+0000 takes two bytes (C0
        /// 80) and each surrogate is coded on its own in three bytes. Example: "A" gives 00 01 41.
        /// </summary>
        public static int writeUTF(string str, DataBuffer output)
        {
            uint strlen = (uint)str.Length;
            uint utflen = 0;
            int offset = 0;
            char c;

            char[] _arr = str.ToCharArray();
            uint i = 0;
            for (; i < strlen; i++)
            {
                c = _arr[i];
                if ((c >= 0x0001) && (c <= 0x007F))
                {
                    utflen++;
                }
                else if (c > 0x07FF)
                {
                    utflen += 3;
                }
                else
                {
                    utflen += 2;
                }
                // The length prefix is 16 bits, so more than 65535 coded bytes raise
                // FormatException before anything is written.
                if (utflen > 65535)
                {
                    //Max size exceeded
                    throw new global::System.FormatException();
                }
            }
            if (utflen > 65535)
            {
                //Max size exceeded
                throw new global::System.FormatException();
            }

            byte[] bytearr = new byte[utflen + 2];

            bytearr[offset++] = (byte)((utflen >> 8)& 0xFF);
            bytearr[offset++] = (byte)((utflen >> 0) & 0xFF);
            for (i = 0; i < strlen; i++)
            {
                c = _arr[i];
                if ((c >= 0x0001) && (c <= 0x007F))
                {
                    bytearr[offset++] = (byte)c;
                }
                else if (c > 0x07FF)
                {
                    bytearr[offset++] = (byte)(0xE0 | ((c >> 12) & 0x0F));
                    bytearr[offset++] = (byte)(0x80 | ((c >> 6) & 0x3F));
                    bytearr[offset++] = (byte)(0x80 | ((c >> 0) & 0x3F));
                }
                else
                {
                    bytearr[offset++] = (byte)(0xC0 | ((c >> 6) & 0x1F));
                    bytearr[offset++] = (byte)(0x80 | ((c >> 0) & 0x3F));
                }
            }

            output.write(bytearr);
            // The count includes the two-byte length prefix.
            return (int)(utflen + 2);

        }
    }
}
