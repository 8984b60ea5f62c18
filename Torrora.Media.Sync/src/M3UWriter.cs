using System.Collections.Generic;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.StreamBuilders;
using Torrora.Media.Format;
using Torrora.Media.Format.M3U;
using Torrora.Media.Music;
using Torrora.Media.Transport;
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.Sync
{
    /// <summary>
    /// Class to handle operations related to writing M3U files
    /// </summary>
    public class M3UWriter
    {
        /// <summary>
        /// Takes a dictionary of M3U lines and a root folder and writes the replaced m3u files to the device
        /// </summary>
        /// <param name="m3ULinesToReplace">Dictionary of replacement M3U lines</param>
        /// <param name="connectionManager">DataTransport connectionManager</param>
        public void FixBrokenM3UFiles(IDictionary<string, string> m3ULinesToReplace, 
                                      DataTransportConnectionManager connectionManager,
                                      IFolderPath rootFolder)
        {
            // One comparer instance is shared by every file written in this pass.
            var comparer = new TrackComparer();
            var m3uExtensions = new List<string> { "m3u" };
            // The true argument is passed through unchanged; only files with the m3u extension are
            // visited, and system files are filtered out.
            foreach (var path in rootFolder.GetChildFilesWithExtensionsFilterSystemFiles(true, m3uExtensions))
            {
                var builder = M3UBuilder.ReplaceLinesInM3U(path, m3ULinesToReplace);

                // Replaces the contents of the file
                this.WriteM3UFile(path, playlistId: (IntegerPlaylistId)0L, builder: builder, comparer: comparer, connectionManager: connectionManager);
            }
        }

        /// <summary>
        /// Copies the updated M3U file to the device
        /// </summary>
        /// <param name="filePath">Path to file to be copied</param>
        /// <param name="playlistId">Playlist ID to be passed to copy command</param>
        /// <param name="builder">Stream builder of new file</param>
        /// <param name="comparer">Comparer between source stream and target file</param>
        /// <param name="connectionManager">DataTransport connectionManager</param>
        private void WriteM3UFile(IFilePath filePath, IntegerPlaylistId playlistId, StreamBuilder builder, TrackComparer comparer, DataTransportConnectionManager connectionManager)
        {
            // The comparer's MediaItemsAreIdentical is handed to the copy as its equality test
            // between the built stream and the existing file.
            StreamLocation streamLocation = new StreamLocation(builder, 
                                                               "m3u", 
                                                               filePath, 
                                                               comparer.MediaItemsAreIdentical, 
                                                               null, 
                                                               null);
            // The same path is both the stream's origin and the copy target, so the file on the
            // device is overwritten in place.
            DataCommand command = new CopyCommand(streamLocation, new FileLocation(filePath), playlistId, connectionManager);
            command.Execute();
        }
    }
}
