/*
 * Declares a COM interface that forwards a show command and left, top, width and height integers
 * straight to an unmanaged window object.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;

namespace NorriRix
{
	[TypeLibType(4160)]
	[ComImport]
	[Guid("7363CE2D-8123-4111-87CC-DB99D1F5C81E")]
	public interface IRHostedStatusWnd
	{
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Show([In] int nCmdShow);
		
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Move([In] int left, [In] int top, [In] int width, [In] int height);
	}
}
