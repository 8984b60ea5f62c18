using System.Runtime.InteropServices;
using Torrora.Common.Utilities.Native.IO;

namespace Torrora.Common.Utilities.Native
{
    /// <summary>
    /// Win32 calls for OLE drag and drop and the cursor position (used by the drag and drop
    /// behaviors of the UI).
    /// </summary>
    public static partial class NativeMethods
    {
        /// <summary>The OLE drop source: asked whether a drag goes on and for cursor feedback.</summary>
        [ComImport]
        [Guid("00000121-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IDropSource
        {
            [PreserveSig]
            int QueryContinueDrag(int fEscapePressed, uint grfKeyState);

            [PreserveSig]
            int GiveFeedback(uint dwEffect);
        }

        [DllImport("ole32.dll")]
        public static extern int DoDragDrop(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, IDropSource pDropSource, int dwOKEffects, int[] pdwEffect);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref Win32Point pt);
    }
}
