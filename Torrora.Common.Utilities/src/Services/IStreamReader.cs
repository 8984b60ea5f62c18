namespace Torrora.Common.Utilities
{
    /// <summary>
    /// A source of characters read in blocks, like TextReader.Read: fills buffer from offset with
    /// up to count characters and returns how many were read (0 at the end).
    /// </summary>
    public interface IStreamReader
    {
        int Read(char[] buffer, int offset, int count);
    }
}
