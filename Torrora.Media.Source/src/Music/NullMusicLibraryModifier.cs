using Torrora.Media.Library;

namespace Torrora.Media.Source.Music
{
	/// <summary>
  /// Null object pattern implementation of <see cref="LibraryModifier"/> for Music.
  /// </summary>
	internal class NullMusicLibraryModifier : LibraryModifier
	{
	}
}
