using Torrora.Media.Format.TLE;

namespace Torrora.Media.Source.TLE
{
    /// <summary>
    /// This delegate is used to provide field by field parsing of the TLF file. Type contains the Field Type to process, length
    /// contains the length of the associated field data, and buffer then contains the data to parse. This method should return
    /// true if the processing went correctly, or false if an error occurred during processing. This method should also either 
    /// consume all of the supplied buffer or set the position in the buffer to the end of the field data, otherwise it may
    /// cause misalignment errors in processing subsquent fields.
    /// </summary>
    /// <param name="type">Field Type</param>
    /// <param name="length">Field Length</param>
    /// <param name="buffer">Field Data</param>
    /// <returns>true if process successful, false otherwise</returns>
    public delegate bool TLEProcessFieldDelegate(int type, int length, DataBuffer buffer);
}
