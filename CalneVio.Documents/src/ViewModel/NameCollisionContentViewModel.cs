using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Torrora.Common.Filesystem.Shell;
using Torrora.Common.Utilities;
using CalneVio.Common;
using CalneVio.Common.Converters;
using CalneVio.Common.Helpers;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using CalneVio.Documents.Models;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device.Interfaces;

namespace CalneVio.Documents.ViewModel
{
    /// <summary>
    ///     Holds the content for the file conflict resolution dialog for a single file
    /// </summary>
    [SuppressMessage( "Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Views", Justification = "Resources in Views" )]
    [SuppressMessage( "Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Dialogs", Justification = "Resources in Dialogs" )]
    public class NameCollisionContentViewModel
    {
        /// <summary>
        ///     NameCollisionContentViewModel constructor
        /// </summary>
        /// <param name="filePathPair">A pair holding the source and destination filesystem paths</param>
        public NameCollisionContentViewModel( KeyValuePair<object, IFilePath> filePathPair )
        {
            // Get the source path, which can be either an IFilePath or a FileContentWrapper
            var sourceFilePath = filePathPair.Key as IFilePath;
            // Only one of the two casts can succeed; when the key is neither type, the size stays
            // 0 and the source date stays null.
            var clipboardItem = filePathPair.Key as FileContentWrapper;

            DateTime? sourceLastWriteTime = null;
            var fileSizeConverter = new FileSizeConverter();
            // Starts at zero so the size shown reads as 0 bytes when the size cannot be read or
            // the key is of another type.
            var fileSizeBytes = (long)0;
            if( sourceFilePath != null )
            {
                sourceLastWriteTime = sourceFilePath.FileSystemInfo.LastWriteTime;
                // The return value is ignored; on failure fileSizeBytes is whatever the out call
                // left, and the lazy policy lets it use cached file information.
                sourceFilePath.TryGetFileSizeInBytes( FileInfoRefreshPolicy.Lazy, out fileSizeBytes );
            }
            else if( clipboardItem != null )
            {
                sourceLastWriteTime = clipboardItem.FriendlyFileDescriptor.LastWriteTime;
                fileSizeBytes = clipboardItem.FriendlyFileDescriptor.FileSize;
            }

            // The converter is called directly with null target type, parameter and culture, the
            // same way a binding would call it, to get a formatted size string.
            SourceFileSize = (string)fileSizeConverter.Convert( fileSizeBytes, null, null, null );

            DestFile = filePathPair.Value;

            // Set file dates (disregard zero/null/default dates)
            SourceFileModifiedDate = (sourceLastWriteTime != null && sourceLastWriteTime != DateTime.MinValue) ? sourceLastWriteTime : null;
            // DestFile is read without a null check, so the pair's value must not be null.
            // DateTime.MinValue is treated as "no date" and becomes null.
            DestFileModifiedDate = DestFile.FileSystemInfo.LastWriteTime != DateTime.MinValue ? DestFile.FileSystemInfo.LastWriteTime : (DateTime?)null;
        }

        /// <summary>
        ///     Get the destination file
        /// </summary>
        public IFilePath DestFile { get; private set; }

        /// <summary>
        ///     Get the destination file modied date
        /// </summary>
        public DateTime? DestFileModifiedDate { get; private set; }

        public string SourceFileSize { get; private set; }

        public DateTime? SourceFileModifiedDate { get; private set; }

        /// <summary>
        /// Always false for this dialog content; it exists for bindings that share a template with
        /// other item views.
        /// </summary>
        public bool UseSelectedStateIcon
        {
            get { return false; }
        }
    }
}
