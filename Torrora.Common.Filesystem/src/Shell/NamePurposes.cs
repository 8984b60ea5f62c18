using System;

namespace Torrora.Common.Filesystem.Shell
{
	/// <summary>
	///     Enumerates the available name purposes.
	/// </summary>
	[Flags]
	public enum NamePurposes : uint
	{
		/// <summary>
		/// Values are combined bit flags; NormalDisplay is zero, so it cannot be tested with a
		/// mask.
		/// </summary>
		NormalDisplay = 0,
		InFolder = 1,
		ForEditing = 0x1000,
		ForAddressBar = 0x4000,
		ForParsing = 0x8000
	}
}
