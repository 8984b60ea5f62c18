using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

namespace Torrora.Media.Common
{
	/// <summary>
	/// Used for retrieving a file path for a library file.
	/// </summary>
	public class LibraryFilePathHelper
	{
		/// <summary>
		/// Library file names are the library id in lower-case hex; import-folder files add the
		/// import path hash after an underscore.
		/// </summary>
		private const string NormalFilePathFormat = "{0:x}";
        private const string ImportFilePathFormat = "{0:x}_{1:x}";

		/// <summary>
		/// Gets the file path for a library file..
		/// </summary>
		/// <param name="libraryId">The id of the library to get the path for.</param>
		/// <param name="settingsFolder">The settings folder for the application.</param>
		public static IFilePath GetLibraryFilePath(IntegerLibraryId libraryId,
			IFolderPath settingsFolder)
		{
			Validate.AssertNotNull(libraryId);
			Validate.AssertNotNull(settingsFolder);

			// The name holds only the id, so every caller with the same library id gets the same
			// file.
			return GetLibraryFilePath(settingsFolder, string.Format(NormalFilePathFormat, libraryId.AsInt64));
		}

        /// <summary>
        /// Gets the file path for a library of a common folder from a folder.
        /// </summary>
        /// <param name="libraryId">The id of the library to get the path for.</param>
        /// <param name="settingsFolder">The settings folder for the application.</param>
        /// <param name="importPath">The path of the import folder.</param>
        public static IFilePath GetLibraryFilePath(IntegerLibraryId libraryId,
            IFolderPath settingsFolder, IFolderPath importPath)
        {
            Validate.AssertNotNull(libraryId);
            Validate.AssertNotNull(settingsFolder);
            Validate.AssertNotNull(importPath);

            // The second part comes from the import path's hash code, so the name stays stable
            // only while that hash does.
            return GetLibraryFilePath(settingsFolder,
                        string.Format(ImportFilePathFormat, libraryId.AsInt64, importPath.GetHashCode()));
        }

        private static IFilePath GetLibraryFilePath(IFolderPath settingsFolder, string desktopFileName)
        {
            // Every library settings file in this helper gets the "fenreto" extension.
            return settingsFolder.ChildFileWithExtension(desktopFileName, "fenreto");
        }
	}
}
