/*
 * Bit flags for known-folder lookups; each named value is a distinct single bit, so they combine
 * with OR.
 */
using System;

namespace Torrora.Common.Filesystem.Shell
{
	[Flags]
	public enum KnownFolderFlag : uint
	{
		SimpleIdList = 0x00000100,
		NotParentRelative = 0x00000200,
		DefaultPaht = 0x00000400,
		Init = 0x00000800,
		NoAlias = 0x00001000,
		DontUnexpand = 0x00002000,
		DontVerify = 0x00004000,
		Create = 0x00008000,
		FlagAliasOnly = 0x80000000,
	}
}
