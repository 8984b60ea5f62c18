using System;

namespace Torrora.Common.Filesystem.VistaFolders
{
	/// <summary>
	///     The Windows Vista known folders that the media sources look up (SpecialFolders.VistaKnownFolderPath); each
	///     one is the special folder that names the same place.
	/// </summary>
	public enum KnownFolder
	{
		Music = Environment.SpecialFolder.MyMusic
	}
}
