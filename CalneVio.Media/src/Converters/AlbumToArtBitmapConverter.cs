namespace CalneVio.Media.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using Torrora.Common.Utilities;
    using CalneVio.Media.Model.Music;
    using Torrora.Media.Music;

    /// <summary>
    /// Converts a IMusicAlbum item and initialized an image control.
    /// </summary>
    public class AlbumToArtBitmapConverter : IMultiValueConverter
    {
        /// <summary>
        /// Starts loading the album art of an album into the given image.
        /// </summary>
        /// <param name="values">The album, the album art manager and the image.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Always null; the image source is set once the art is loaded.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings must supply exactly three values in order: album, art manager, image.
            Validate.AssertNotNull(values);
            Validate.AssertIsTrue<ArgumentException>(values.Length == 3);

            var album = values[0] as IMusicAlbum;
            Validate.AssertNotNull(album);

            var albumArtManager = values[1] as AlbumArtManager;
            
            // If null, just return
            if (albumArtManager == null)
            {
                // The manager binding may not be resolved yet. Returning null lets the binding try
                // again later, with no exception.
                return null;
            }

            var image = values[2] as Image;
            Validate.AssertNotNull(image);

            // In the case of the All View, we don't have album art. In that case,
            // just return null.
            if (album.ArtFilePath == null)
            {
                return null;
            }

            // Grab the item thumbnail and stash it.
            albumArtManager.GetAlbumArtAsync(
                album, (IMusicAlbum albumObj, BitmapSource bitmapSrc) =>
                    {
                        // The callback is dispatched to the thread that made the request, which is
                        // the UI thread during binding, so this can set the image's Source.
                        image.Source = bitmapSrc;
                    });

            return null;
        }

        /// <summary>
        /// Converts a value back to another type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Nothing.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
