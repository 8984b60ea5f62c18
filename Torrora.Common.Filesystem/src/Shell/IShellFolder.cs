using System;
using System.Runtime.InteropServices;
using Torrora.Common.Utilities;

namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	/// Method order must follow the native vtable; each slot is called by position.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("000214E6-0000-0000-C000-000000000046")]
	public interface IShellFolder
	{
		// Translates a file object's or folder's display name into an item identifier list.
		// Return value: error code, if any
		[PreserveSig]
		Int32 ParseDisplayName(
			IntPtr hwnd, // Optional window handle
			IntPtr pbc, // Optional bind context that controls the parsing operation. This parameter is normally NULL.
			[MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, // Null-terminated UNICODE string with the display name.
			out UInt32 pchEaten, // Pointer to a ULONG value that receives the number of characters of the display name that was parsed.
			out ComMemorySafeHandle ppidl, // Pointer to an ITEMIDLIST pointer that receives the item identifier list for the object.
			ref UInt32 pdwAttributes); // Optional parameter that can be used to query for file attributes.
		// this can be values from the SFGAO enum

		// Allows a client to determine the contents of a folder by creating an item
		// identifier enumeration object and returning its IEnumIDList interface.
		// Return value: error code, if any
		[PreserveSig]
		UInt32 EnumObjects(
			IntPtr hwnd, // If user input is required to perform the enumeration, this window handle should be used by the enumeration object as the parent window to take user input.
			ContainerEnumerationOptions grfFlags, // Flags indicating which items to include in the enumeration. For a list of possible values, see the SHCONTF enum. 
			out IEnumIDList ppenumIDList); // Address that receives a pointer to the IEnumIDList interface of the enumeration object created by this method. 

		// Retrieves an IShellFolder object for a subfolder.
		// Return value: error code, if any
		[PreserveSig]
		UInt32 BindToObject(
			ComMemorySafeHandle pidl, // Address of an ITEMIDLIST structure (PIDL) that identifies the subfolder.
			IntPtr pbc, // Optional address of an IBindCtx interface on a bind context object to be used during this operation.
			[In] ref Guid riid, // Identifier of the interface to return. 
			out IShellFolder ppv); // Address that receives the interface pointer.

		// Requests a pointer to an object's storage interface. 
		// Return value: error code, if any
		[PreserveSig]
		Int32 BindToStorage(
			IntPtr pidl, // Address of an ITEMIDLIST structure that identifies the subfolder relative to its parent folder.  
			IntPtr pbc, // Optional address of an IBindCtx interface on a bind context object to be used during this operation.
			Guid riid, // Interface identifier (IID) of the requested storage interface.
			[MarshalAs(UnmanagedType.Interface)] out object ppv); // Address that receives the interface pointer specified by riid.

		/// <summary>
		/// The comparison result is in the returned HRESULT, so PreserveSig must stay.
		/// </summary>
		[PreserveSig]
		Int32 CompareIDs(
			Int32 lParam, // Value that specifies how the comparison should be performed. 
			IntPtr pidl1, // Pointer to the first item's ITEMIDLIST structure.
			IntPtr pidl2); // Pointer to the second item's ITEMIDLIST structure.

		/// <summary>
		/// The returned object must be cast to the interface requested by riid.
		/// </summary>
		[PreserveSig]
		Int32 CreateViewObject(
			IntPtr hwndOwner, // Handle to the owner window. 
			Guid riid, // Identifier of the requested interface.
			[MarshalAs(UnmanagedType.Interface)] out object ppv); // Address of a pointer to the requested interface.

		// Retrieves the attributes of one or more file objects or subfolders.
		[PreserveSig]
		Int32 GetAttributesOf(
			UInt32 cidl, // The number of file objects or subfolders specified in the apidl parameter. 
			[MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, // A pointer to an array of ITEMIDLIST pointers, each of which uniquely identifies a file object or subfolder relative to the parent folder.
			ref UInt32 rgfInOut); // On entry, an array of values indicating the attributes that the caller is requesting. On exit, this array contains the attributes that were common to all the specified objects. 
		// this can be values from the SFGAO enum

		// Retrieves an OLE interface that can be used to carry out actions on the specified file objects or folders.
		void GetUIObjectOf(
			IntPtr hwndOwner, // Handle to the owner window that the client should specify if it displays a dialog box or message box.
			int cidl, // The number of file objects or subfolders specified in the apidl parameter. 
			ref ComMemorySafeHandle apidl, // A pointer to an array of PIDLs of type ITEMIDLIST that specify the file objects or folders for which the interface is to be returned.
			ref Guid riid, // Identifier of the COM interface object to return. 
			out int prgfInOut, // Reserved. 
			ref IExtractImage ppvOut); // Pointer to the requested interface. 

		// Retrieves the display name for the specified file object or subfolder
		StrRet GetDisplayNameOf(
			IntPtr pidl, // Address of an ITEMIDLIST structure (PIDL) that uniquely identifies the file object or subfolder relative to the parent folder.
			UInt32 uFlags); // Flags used to request the type of display name to return. For a list of possible values, see the SHGNO enum. 

		// Sets the display name of a file object or subfolder, changing the item identifier in the process.
		// Return value: error code, if any
		[PreserveSig]
		Int32 SetNameOf(
			IntPtr hwnd, // Handle to the owner window of any dialog or message boxes that the client displays.
			IntPtr pidl, // Pointer to an ITEMIDLIST structure that uniquely identifies the file object or subfolder relative to the parent folder.
			[MarshalAs(UnmanagedType.LPWStr)] string pszName, // Pointer to a null-terminated string that specifies the new display name.
			uint uFlags, // Flags indicating the type of name specified by the lpszName parameter. For a list of possible values, see the documentation for the SHGDNF enum.
			out IntPtr ppidlOut); // Receives the ITEMIDLIST of the object when the rename was successful. This parameter can be set to NULL.
	}
}
