using System.Collections.Generic;

namespace Torrora.Common.Filesystem
{
    /// <summary>
    /// Retrieve a file type description (this is what is shown in treeview details view etc.)
    /// e.g. 'Text Document (.txt)''
    /// </summary>
    public class ShellFileTypeManager
    {
        /// <summary>
        /// Extractor used to query the shell for file type descriptions
        /// </summary>
        private readonly ShellIconAndFileTypeExtractor _shellIconAndFileTypeExtractor;

        /// <summary>
        /// Storage to hold known file descriptions (no need to reload all the time after the first hit)
        /// </summary>
        private IDictionary<string, string> _fileTypeDescriptions = new Dictionary<string, string>();

        /// <summary>
        /// Setup the API
        /// </summary>
        public ShellFileTypeManager()
        {
            _shellIconAndFileTypeExtractor = new ShellIconAndFileTypeExtractor();
        }

        /// <summary>
        /// Return the description of the file type using the file extension to pull the description 
        /// from the cache or the API
        /// </summary>
        /// <param name="filePath">
        /// File Path to get the description for
        /// </param>
        /// <returns>
        /// The file type description
        /// </returns>
        public string GetFileTypeDescription(IFilePath filePath)
        {
            // Keys are upper-cased so ".txt" and ".TXT" share one cache entry.
            string fileExtension = filePath.FileExtension.ToUpperInvariant();

            string fileType = string.Empty;

            if (_fileTypeDescriptions.TryGetValue(fileExtension, out fileType))
            {
                return fileType;
            }

            // Only the first path with a given extension reaches the shell; later files with that
            // extension get its description even if they would differ.
            fileType = _shellIconAndFileTypeExtractor.ExtractFileTypeDescription(filePath);
            // Add is safe here only because TryGetValue just missed; the dictionary is not locked,
            // so concurrent callers could both miss and the second Add would throw.
            _fileTypeDescriptions.Add(fileExtension, fileType);

            return fileType;
        }
    }
}
