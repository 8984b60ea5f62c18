namespace CalneVio.Services.Device.HttpControlChannel
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    using Torrora.Common.Utilities;

    /// <summary>
    /// Helper class to parse the result.XML from Metadata retrieval
    /// </summary>
    public class MetadataResultReader : DisposableBase, IStreamReader
    {
        /// <summary>
        /// Defines a regex pattern with an opentag, followed by any amount whitespace, followed by a CDATA begin tag. Any whitespace between the start and end of the match here will be
        /// removed before streaming back to the reader. We don't want random whitepsace.
        /// </summary>
        private const string StartingPattern = "<Metadata>\\s*<!\\[CDATA\\[";

        /// <summary>
        /// Defines a regext whitespace, followed by a CDATA closing tag, followed by whitespace and then a metadata closing tag tag.
        /// </summary>
        private const string ClosingPattern = @"\]\s*\]\s*>\s*</Metadata>";

        /// <summary>
        /// This represents the regex options used for the two previous patterns.
        /// </summary>
        private const RegexOptions RegExOptions = RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.Singleline
                                                  | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant;

        /// <summary>
        /// Readahead size controls the data that has to be read before the regex patternds can succeed. If the size of the data we are streaming is less than this, this data will only be
        /// read once. Also the size of the character array we match on (we transform later to a byte array).
        /// </summary>
        private const int ReadAheadSize = 1024;

        /// <summary>
        /// How big the first chunk we are going to read is.
        /// </summary>
        private const int FirstChunkSize = 1024;

        /// <summary>
        /// The size of the buffer used internal to this streamer.
        /// </summary>
        private const int BufferSize = ReadAheadSize * 4;

        #region Fields

        /// <summary>
        /// Data buffer used by the class. If all the data requsted is already here, has been read in directly and will be faster. Otherwise we transfer here and continue to read in.
        /// </summary>
        private readonly StringBuilder _bufferedData = new StringBuilder();

        /// <summary>
        /// Built in regex for matching the start tag.
        /// </summary>
        private readonly Regex _startingRegEx = new Regex(StartingPattern, RegExOptions);

        /// <summary>
        /// Built in regex for matching the closing tag.
        /// </summary>
        private readonly Regex _closingRegEx = new Regex(ClosingPattern, RegExOptions);

        /// <summary>
        /// Raw buffer for directly reading in ReadAhead chunks.
        /// </summary>
        private readonly char[] _buffer = new char[BufferSize];

        /// <summary>
        /// If we have found the end tag or not yet.
        /// </summary>
        private bool _isEndTagReached;

        /// <summary>
        /// Stores the stream. We have to keep it because it could be closed, or have ownership of the stream. To be safe, this class will clean it up.
        /// </summary>
        private readonly Stream _stream;

        /// <summary>
        /// The streamreader that we are streaming the result to.
        /// </summary>
        private readonly StreamReader _streamReader;

        #endregion

        #region Construction
        
        /// <summary>
        /// Constructs this class from a xml stream
        /// </summary>
        /// <param name="xmlStream">stream with xml data</param>
        public MetadataResultReader(Stream xmlStream)
        {
            // The reader takes ownership of the stream and disposes it together with the
            // StreamReader.
            _streamReader = new StreamReader(xmlStream);
            _stream = xmlStream;

            // The first chunk is parsed in the constructor, so construction blocks on the network
            // until data arrives or the stream ends.
            ReadToStartTag();
        }

        #endregion

        #region Properties

        /// <summary>
        /// True if the JSON has metadata
        /// </summary>
        public bool HasMetadata { get; private set; }

        /// <summary>
        /// Gets the error code from the exception
        /// </summary>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Gets the error message
        /// </summary>
        public string ErrorMessage { get; private set; }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads to the start tag and removes all the unwanted open tag data.
        /// </summary>
        private void ReadToStartTag()
        {
            // Read our first chunk and see if we have the start tag.
            int read = ReadAheadChunk(FirstChunkSize);

            // An empty stream leaves HasMetadata false and ErrorCode 0, so the caller treats it as
            // a generic failure.
            if (read > 0)
            {
                // The start tag must appear within the first chunk; if it starts further in, the
                // response is handled as an error.
                Match match = _startingRegEx.Match(_bufferedData.ToString());

                // Removed the starting tag from the data until the end of the start tag from
                if (match.Success)
                {
                    // Everything up to and including the CDATA opener is dropped, so readers see
                    // only the payload.
                    _bufferedData.Remove(0, match.Index + match.Length);
                    HasMetadata = true;
                }
                else
                {
                    // A missing start tag is taken to mean an error document, which is read to its
                    // end and parsed.
                    HandlerError();
                }
            }
            else
            {
                ErrorMessage = "No data found.";
            }
        }

        /// <summary>
        /// Reads the stream to the next character to be read. Also will strip the ]]></Metadata> at the end of the xml file.
        /// </summary>
        /// <param name="buffer">buffer to read into</param>
        /// <param name="offset">offset into buffer</param>
        /// <param name="count">size of data to read</param>
        /// <returns>number of chars read</returns>
        public int Read(char[] buffer, int offset, int count)
        {
            // Check preconditions. Wont work if count > buffer size.
            Validate.AssertIsTrue<ArgumentOutOfRangeException>((count <= BufferSize));
            // Count cannot exceed BufferSize (4096) and offset cannot be negative; room in the
            // target buffer is not checked.
            Validate.AssertIsTrue<ArgumentOutOfRangeException>((offset >= 0));

            // We have to read more, but that is ok, its small and only will happen once.
            int sizeToLoad = count + ReadAheadSize;
            // Buffering keeps at least count + ReadAheadSize characters, for example 1024 + 1024 =
            // 2048, so a closing pattern split across reads is still whole when matched.
            if (sizeToLoad > _bufferedData.Length && (!_isEndTagReached))
            {
                this.ReadAheadChunk(sizeToLoad - _bufferedData.Length);
            }

            // This is a rather expensive operation, and might not be in keeping with the performance requirements. But since we expect the bulk of the search to occur
            // the first time it hits, this will (reasonably) ensure we we find the end. This seems to be a more efficienct method that trying to target where to start
            // the regex since the length of the buffer changes regularly due to the trimmings we are doing.
            if (!_isEndTagReached)
            {
                // The whole buffer is scanned on every call until the end tag is found, because
                // trimming shifts where a match could start.
                Match match = _closingRegEx.Match(_bufferedData.ToString());

                if (match.Success)
                {
                    // Remove everything past the beginning of the match until the end of the buffer data. When we read we will read all the buffer data.
                    var amountToRemove = _bufferedData.Length - match.Index; 
                    // The closing CDATA and Metadata tags and anything after them are dropped.
                    // Later reads only drain what remains, and 0 is returned once it is empty.
                    _bufferedData.Remove(match.Index, amountToRemove);
                    _isEndTagReached = true;
                }
            }

            return TransferBufferedChars(buffer, offset, count);
        }

        /// <summary>
        /// Reads a large chunk in from the stream reader, this is more effecient than transferring char by char from the StreamReader. Somewhat.
        /// </summary>
        /// <param name="count">size of the chunk to read.</param>
        /// <returns>number of chars read</returns>
        private int ReadAheadChunk(int count)
        {
            // Reads always request the full 4096-character buffer, whatever count is, and stop
            // only after more than count characters have arrived or the stream ends.
            int read = _streamReader.Read(_buffer, 0, BufferSize);
            int amountRead = read;
            while (read > 0)
            {
                // Append the data. Generall we will read always 1k chars. This is an expensive operation, so we want to use it minimally.
                string bufferAsString = new string(_buffer, 0, read);
                _bufferedData.Append(bufferAsString);

                // If we have read more than our sample count of data stop.
                if (amountRead > count)
                {
                    break;
                }

                read = _streamReader.Read(_buffer, 0, BufferSize);
                amountRead += read;
            }

            return amountRead;
        }

        /// <summary>
        /// Transfers data from the read ahead buffer to the actual buffer.
        /// </summary>
        /// <param name="buffer">buffer to transfer data into</param>
        /// <param name="offset">offset into buffer</param>
        /// <param name="count">size of data to read</param>
        /// <returns>number of chars transfered</returns>
        private int TransferBufferedChars(char[] buffer, int offset, int count)
        {
            var size = Math.Min(count, _bufferedData.Length);
            if (size > 0)
            {
                _bufferedData.CopyTo(0, buffer, offset, size);
                _bufferedData.Remove(0, size);
            }

            return size;
        }

        /// <summary>
        /// There was a problem with the retult, so set the metadata reader as an error.
        /// </summary>
        private void HandlerError()
        {
            // Error report.
            XmlDocument document = ConvertDataToXml();
            // Parse errors from malformed XML in ConvertDataToXml are not caught here and escape
            // from the constructor.
            Tuple<string, string> error = WebResultParser.ExtractXmlErrorToTuple(document);
            if (error != null)
            {
                ErrorMessage = string.Format("[JsonMetadataReader] Error.  Id:{0} Description: {1}", error.Item1, error.Item2);
                try
                {
                    // On success ErrorCode holds the device's code, which MakeRequestForMetadata
                    // checks for the session error.
                    ErrorCode = Convert.ToInt32(error.Item1);
                    return;
                }
                catch (Exception ex)
                {
                    ErrorMessage = string.Format("[JsonMetadataReader] Error converting error code: {0}", ex);
                } 
                
            }

            // This is reached when no error tuple is found or the code does not convert, and it
            // replaces any conversion message set above.
            ErrorMessage = string.Format("[JsonMetadataReader] Unable to extract json text.");
        }

        /// <summary>
        /// Converts the data in the buffer to data
        /// </summary>
        /// <returns>xml document from the data</returns>
        private XmlDocument ConvertDataToXml()
        {
            // The rest of the stream is pulled in so LoadXml sees the whole document.
            _bufferedData.Append(_streamReader.ReadToEnd());
            // A null resolver stops LoadXml from fetching external entities or DTDs named in
            // device responses.
            var xmlDocument = new XmlDocument { XmlResolver = null };
            xmlDocument.LoadXml(_bufferedData.ToString());

            return xmlDocument;
        }

        #endregion

        #region DisposableBase
        /// <summary>
        /// Dispose managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">True if disposing managed resources, false if just releasing unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            // Dispose managed and unmanaged resources if disposing
            if (disposing)
            {
                // The underlying stream is disposed explicitly as well, in case the reader has
                // left it open.
                _streamReader.Dispose();
                _stream.Dispose();
            }
            
            // Alert our base class that we are disposed
            base.Dispose(disposing);
        }
        #endregion
    }
}
