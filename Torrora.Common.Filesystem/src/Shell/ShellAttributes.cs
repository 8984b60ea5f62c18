/*
 * Bit flags for a shell item's capabilities, display state and content, plus masks that OR groups
 * of them together.
 */
using System;

namespace Torrora.Common.Filesystem.Shell
{
	[Flags]
	public enum ShellAttributes : uint
	{
		// ***** Capabilities ***** //
		CanCopy = 0x00000001,
		CanMove = 0x00000002,
		CanLink = 0x00000004,
		Storage = 0x00000008,
		CanRename = 0x00000010,
		CanDelete = 0x00000020,
		HasPropertySheet = 0x00000040,
		DropTarget = 0x00000100,
		/// <summary>
		/// ORs to 0x177; Storage (0x8) is left out of this mask.
		/// </summary>
		CapabilityMask = ( CanCopy | CanMove | CanLink | CanRename | CanDelete |
							 HasPropertySheet | DropTarget ),


		// ***** Display Attributes ***** //
		Encrypted = 0x00002000,
		IsSlow = 0x00004000,
		Ghosted = 0x00008000,
		Link = 0x00010000,
		Share = 0x00020000,
		ReadOnly = 0x00040000,
		Hidden = 0x00080000,
		/// <summary>
		/// ORs to 0xFC000; Encrypted is not included.
		/// </summary>
		DisplayAttributeMask = ( IsSlow | Ghosted |
									   Link | Share | ReadOnly | Hidden ),

		FileSystemAncestor = 0x10000000,
		Folder = 0x20000000,
		FileSystemObject = 0x40000000,
		HasSubFolder = 0x80000000,
		/// <summary>
		/// Same bit as HasSubFolder, so a test against either matches both.
		/// </summary>
		ContentMask = 0x80000000,

		Validate = 0x01000000,
		Removable = 0x02000000,
		Compressed = 0x04000000,
		Browsable = 0x08000000,
		NonEnumerated = 0x00100000,
		NewContent = 0x00200000,
		/// <summary>
		/// CanMoniker, HasStorage and Stream share one bit, so flag tests cannot tell them apart.
		/// </summary>
		CanMoniker = 0x00400000,
		HasStorage = 0x00400000,
		Stream = 0x00400000,
		StorageAncestor = 0x00800000,

		/// <summary>
		/// ORs to 0x70C50008, which through Stream also covers CanMoniker and HasStorage.
		/// </summary>
		StorageCapabilityMask  = ( Storage | Link | ReadOnly | Stream | StorageAncestor |
										 FileSystemAncestor | Folder | FileSystemObject )

	} ;
}
