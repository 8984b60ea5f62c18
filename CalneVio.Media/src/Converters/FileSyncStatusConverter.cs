using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Windows.Threading;
using System.Globalization;
using Torrora.Media.Transport;
using Torrora.Common.Filesystem;
using CalneVio.Common.Resources;

namespace CalneVio.Media.Converters
{
    //For an item being synced to a device, produce the string explaining
    //its transfer status progress. e.g. converts FileSyncStatusEventArgs
    //to a string which says
    //Copying xyz.mp3 to device

    internal sealed class FileSyncStatusDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value type, including null, yields null so the binding shows nothing.
            FileSyncStatusEventArgs item = value as FileSyncStatusEventArgs;
            if (item == null)
                return null;

            string fileName = item.FileName;

            // Only rooted paths are cut down to the file name; relative names and empty names are
            // shown as given.
            if (!String.IsNullOrEmpty(item.FileName) && System.IO.Path.IsPathRooted(item.FileName))
            {
                // if the filename is rooted, extract just the file name
                FilePath filePath = new FilePath(item.FileName);
                fileName = filePath.FileName;
            }

            // Art download and discovery take no file name; the other operations insert it into
            // their format string.
            switch (item.CurrentOperation)
            {
                case FileSyncStatusEventArgs.Operation.DownloadArt:
                    return String.Format(Language.___StartingiTunesForAlbumArt);
                case FileSyncStatusEventArgs.Operation.Copying:
                    return String.Format(Language.___CopyDescriptionFormat, fileName);
                case FileSyncStatusEventArgs.Operation.Discovery:
                    return String.Format(Language.___DiscoveryDescriptionFormat);
                case FileSyncStatusEventArgs.Operation.Removing:
                    return String.Format(Language.___RemoveDescriptionFormat, fileName);
                case FileSyncStatusEventArgs.Operation.Scaling:
                    return String.Format(Language.___ScalingDescriptionFormat, fileName);
                case FileSyncStatusEventArgs.Operation.Transcoding:
                    return String.Format(Language.___TranscodingDescriptionFormat, fileName);
            }
            // Operations not listed here get a generic "processing" text.
            return Language.___ProgressProcessing;
        }

        /// <summary>
        /// We are performing only one-way bindings, from the source data to the UI. Since nothing
        /// in the UI changes the view, we don't convert the values back.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// This class is used to retrieve the content of a different listbox than the current one.
    /// It depends on the view coding: each listbox that needs to get its content from another listbox
    /// use this converter and set the parameter property of the converter specifying the listbox to
    /// bind it content with.
    /// </summary>
    class ListBoxItemSelector : IValueConverter
    {
        /// <summary>
        /// Static, so the name is shared by every instance of this converter across all list boxes.
        /// </summary>
        static string _listBoxName;

        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            // Shouldn't do the conversion self bind
            if (String.Compare(_listBoxName, parameter as string) != 0)
            {
                return null;
            }
            // Give the value form the correct ListBox name
            return value;
        }
        public object ConvertBack(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            // Records which list box last pushed a value back, which is what decides later Convert
            // calls.
            _listBoxName = parameter as string;
            return value;
        }
    }
}
