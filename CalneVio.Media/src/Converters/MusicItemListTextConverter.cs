namespace CalneVio.Media.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using CalneVio.Common.Resources;
    using Torrora.Media;
    using Torrora.Media.Music;

    /// <summary>
    /// Converter to take a list of music tracks and display the name of the container
    /// and the number of tracks.
    /// </summary>
    public class MusicItemListTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts the list of music tracks and returns a string.
        /// </summary>
        /// <param name="value">The list of music tracks</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The name of the container and number of items.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mediaItemList = value as IMediaItemList<IMusicTrack>;

            if (mediaItemList == null)
            {
                // A value of the wrong type throws an exception here; it does not return null.
                throw new ArgumentNullException("value", "value must be IMediaItemList<IMusicTrack>");
            }

            var name = mediaItemList.Name;

            // Prepend the artist name if we are an album.
            if (mediaItemList is IMusicAlbum)
            {
                var album = mediaItemList as IMusicAlbum;
                // For a compilation, the localized "various artists" text replaces the artist. An
                // empty artist keeps the plain list name.
                var artistName = album.IsMultiArtistCompilation ? Language.___VariousArtists : album.ArtistName;
                if (!string.IsNullOrEmpty(artistName))
                {
                    name = string.Format(Language.___AlbumArtistDisplayFormat, artistName, album.Name);
                }
            }

            // The count is the number of tracks in the list; it is inserted into the localized
            // display format.
            return string.Format(Language.___MusicItemDisplayFormat, name, mediaItemList.Count);
        }

        /// <summary>
        /// Converts a value back to another type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Nothing.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
