/*
 * Disposable session that hands out a binary reader and a binary writer, and can be closed.
 */
using System.IO;

namespace Torrora.Media
{
    public interface IFileSession : System.IDisposable
    {
        BinaryReader GetBinaryReader();
        BinaryWriter GetBinaryWriter();

        void Close();
    }
}
