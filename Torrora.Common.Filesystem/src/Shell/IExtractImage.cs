using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	///     This interface provides access to the image extract source. One shouldn't confuse the image extraction
	///     notion with the terminology used in the Shell regarding extracting from a compressed file - here the
	///     code extracts an image from an image file.
	/// </summary>
	[ComImport, Guid("BB2E617C-0920-11d1-9A0B-00C04FC2D6C1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IExtractImage
	{
		/// <summary>
		///     Gets the location and the requested dimensions of the image to extract.
		/// </summary>
		void GetLocation(
			[Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pathBuffer,
			int cch,
			ref int priority,
			ref ImageDimensions imageDimensions,
			int colorDepth,
			ref int flags);

		/// <summary>
		/// The returned handle is unmanaged; the caller owns it and must release it.
		/// </summary>
		void Extract(out IntPtr thumbnail);
	}
}
