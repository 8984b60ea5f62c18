using System;
using System.IO;

namespace Torrora.Media.Format.ASF
{
    /// <summary>
    /// Finds the header object in an ASF stream, skipping any objects that come before it.
    /// </summary>
    public class ASFBuilder
    {
        private readonly LittleEndianStreamReader _reader;
        private int _ignoredObjects;

        public ASFBuilder(LittleEndianStreamReader reader)
        {
            _reader = reader;
            _ignoredObjects = 0;
        }

        public virtual ASFFile Build(Stream inputStream, bool retrieveEmbeddedImage)
        {
            var result = new ASFFile();
            bool headerObjectFound = false;

            try
            {
                // An empty stream gives a result with no header and no corrupt flag, only the
                // length.
                while (inputStream.Position < inputStream.Length)
                {
                    var guid = _reader.PeekAtGuid(inputStream);
                    var upperCaseGuid = guid.ToString().ToUpper();
                    switch (upperCaseGuid)
                    {
                        case ASFHeaderObjectReader.GUID:
                            var headerReader = new ASFHeaderObjectReader(inputStream, inputStream.Position, _reader, retrieveEmbeddedImage);
                            var header = headerReader.Read();
                            result.Header = header;
                            headerObjectFound = true;
                            break;
                        default:
                            var reader = new ASFObjectReader(inputStream, _reader, inputStream.Position);
                            reader.Read();
                            ++_ignoredObjects;
                            break;
                    }

                    //We are not using any of the objects that follow the header object in an ASF file, so stop here to save reading time.
                    if (headerObjectFound)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
                //If we encounter any parsing error upon the files content - set the isCorrupt flag to true
                result.IsCorrupt = true;
            }

            // The size reported is the stream length, not the size stored in the file properties
            // object.
            result.FileSize = inputStream.Length;

            return result;
        }
    }
}
