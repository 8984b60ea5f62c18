using System;

namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	///     The container enumeration options
	/// </summary>
	[Flags]
	public enum ContainerEnumerationOptions : uint
	{
		/// <summary>
		///     Folder options
		/// </summary>
		Folders = 32,

		/// <summary>
		///     Option of allowing non folders
		/// </summary>
		NonFolders = 64,

		/// <summary>
		///     Option of including hidden
		/// </summary>
		IncludeHidden = 128,

		/// <summary>
		///     The initialize list on first next call
		/// </summary>
		InitOnFirstNext = 256,

		/// <summary>
		///     Net printer option
		/// </summary>
		NetPrinterSearch = 512,

		/// <summary>
		///     Sharable option
		/// </summary>
		Sharable = 1024,

		/// <summary>
		///     The storage option
		/// </summary>
		Storage = 2048,

		/// <summary>
		///     The name the media images part (Torrora.Media.Images) uses for non folders
		/// </summary>
		Files = NonFolders
	}
}
