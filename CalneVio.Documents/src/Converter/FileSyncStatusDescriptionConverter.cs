namespace CalneVio.Documents.Converter
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Windows.Data;
    using Torrora.Common.Filesystem;
    using CalneVio.Common.Resources;
    using Torrora.Media.Transport;

    /// <summary>
    /// A converter that returns the description to be shown under progress bar in Documents Progress screen based on progress event arguments.
    /// </summary>
    internal sealed class FileSyncStatusDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Helper method that returns whether the provided value is a <see cref="FileSyncStatusEventArgs"/>.
        /// If true, returns the description based on its value, otherwise returns null.
        /// </summary>
        /// <param name="value">
        /// Value is to be converted.
        /// </param>
        /// <param name="targetType">
        /// Type of the input object.
        /// </param>
        /// <param name="parameter">
        /// The description to place in UI.
        /// </param>
        /// <param name="culture">
        /// Culture of the VM.
        /// </param>
        /// <returns>
        /// Returns the description that should be placed in UI.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value other than a FileSyncStatusEventArgs, including null, yields null, so the
            // bound text stays empty.
            FileSyncStatusEventArgs eventArgs = value as FileSyncStatusEventArgs;

            if (eventArgs == null)
            {
                return null;
            }

            string fileDescription = eventArgs.FileName;

            if (!string.IsNullOrEmpty(eventArgs.FileName))
            {
                // Only rooted paths are reduced to their file name; a bare name is shown as it
                // arrives.
                if (Path.IsPathRooted(eventArgs.FileName))
                {
                    try
                    {
                        var filePath = new FilePath(eventArgs.FileName);
                        fileDescription = filePath.FileName;
                    }
                    catch (DriveNotReadyException)
                    {
                        // A drive that is not ready while the file name is read yields no
                        // description at all rather than a partial one.
                        return null;
                    }
                }

                const int fileNameLength = 60;
                string truncString = Language.TextEllipse;

                // Names over 60 characters are cut short so that the cut part plus the ellipsis
                // text takes about 60 characters. For example, with a three-character ellipsis a
                // 100-character name keeps its first 57.
                if (fileDescription.Length > fileNameLength)
                {
                    fileDescription = fileDescription.Substring(0, fileNameLength - truncString.Length);
                    fileDescription = string.Format(Language.TextEllipseFormat, fileDescription);
                }
            }

            // Choose translation and format strings seperately so that the space issue in French can be fixed more easily in the future.
            switch (eventArgs.CurrentOperation)
            {
                // Copying a file and copying a folder share the same description format.
                case FileSyncStatusEventArgs.Operation.CopyFile:
                case FileSyncStatusEventArgs.Operation.CopyFolder:
                    return string.Format(Language.CopyDescriptionFormat, fileDescription);
                case FileSyncStatusEventArgs.Operation.Remove:
                    return string.Format(Language.RemoveDescriptionFormat, fileDescription);
                case FileSyncStatusEventArgs.Operation.PreDeleteCounting:
                    return Language.PreparingToDelete;
                // Any other operation gets a generic processing text without the file name.
                default:
                    return Language.ProgressProcessing;
            }
        }

        /// <summary>
        /// Funtion is not implemented in this class.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="targetType">Type of the target object.</param>
        /// <param name="parameter">Passed parameter.</param>
        /// <param name="culture">CultureInfo.</param>
        /// <returns>Not Implemented.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException();
        }
    }
}
