using System;

namespace Torrora.Common.Filesystem.Native
{
	/// <summary>
	///     Determines the semantics of a file move
	/// </summary>
	[Flags]
	public enum MoveFileFlags
	{
		/// <summary>
		///     Specifies that the file move succeeds if there is an existing file with the same name as newPath
		/// </summary>
		ReplaceExisting = 0x00000001,

		/// <summary>
		///     Specifies that the file moved is written out to disk
		/// </summary>
		Transactional = 0x00000008,

		/// <summary>
		///     The name callers use for the flag above (MOVEFILE_WRITE_THROUGH)
		/// </summary>
		WriteThrough = Transactional,

		// Names the media transport (Torrora.Media.Transport) uses.
		MovefileReplaceExisting = ReplaceExisting,
		MovefileWriteThrough = WriteThrough,
	}
}
