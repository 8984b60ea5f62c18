using System;

namespace Torrora.Common.Filesystem.Native
{
	/// <summary>
	///     Required accesses to a file
	/// </summary>
	[Flags]
	internal enum EFileAccess : uint
	{
		/// <summary>
		///     Generic Read access
		/// </summary>
		GenericRead = 0x80000000,
		/// <summary>
		///     Generic Write access
		/// </summary>
		GenericWrite = 0x40000000,
		/// <summary>
		///     Generic Execute access
		/// </summary>
		GenericExecute = 0x20000000,
		/// <summary>
		///     Generic All
		/// </summary>
		GenericAll = 0x10000000,
	}
}
