/*
 * Adds one modifier and one copier to the base lists; the modifier always returns false and the
 * copier's body is empty.
 */
namespace Torrora.Media.Source {
	public class FsdsLibraryModifier : LibraryModifier {
		public FsdsLibraryModifier() {
			_modifiers.Add(FileItemCategoryModifier);
			_copiers.Add(VideoCategoryCopier);
		}

		private static bool FileItemCategoryModifier(IMediaItem item, IMediaItemProvider provider) {
			return false;
		}

		private void VideoCategoryCopier(IMediaItem source, IMediaItem destination, IMediaItemProvider provider) {
		}
	}
}
