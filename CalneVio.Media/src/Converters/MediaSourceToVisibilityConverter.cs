namespace CalneVio.Media.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    using Torrora.Media;

    using EntryPoint = Torrora.Media.MediaSource;

    /// <summary>
    /// Converts a <see cref="MediaSource"/> value to an enum <see cref="VisibleMediaSource"/> value.
    /// </summary>
    public class MediaSourceToVisibilityConverter : MarkupExtension, IValueConverter
    {
        #region Fields

        /// <summary>
        /// The static instance of the converter class.
        /// </summary>
        private static MediaSourceToVisibilityConverter instance = new MediaSourceToVisibilityConverter();

        /// <summary>
        /// The lookup dictionary for converting a <see cref="MediaSource"/> value to an 
        /// <see cref="VisibleMediaSource"/> value.
        /// </summary>
        private IDictionary<EntryPoint, VisibleMediaSource> mediaSourceLookup;

        #endregion

        /// <summary>
        /// Instance constructor.
        /// </summary>
        public MediaSourceToVisibilityConverter()
        {
            this.CreateMediaSourceLookup();
        }

        #region Public Methods and Operators

        /// <summary>
        /// Override that provides a singleton instance for xaml references of the given class.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns>A singleton instance.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // XAML markup usage always gets this one shared instance, not the instance that was
            // created during parsing.
            return MediaSourceToVisibilityConverter.instance;
        }

        /// <summary>
        /// Converts a type to another type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>A object.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of the wrong type, a null value, or a missing or wrong-typed parameter gives
            // null instead of a Visibility.
            if (!(value is EntryPoint) || !(parameter is VisibleMediaSource))
            {
                return null;
            }
            // The indexer throws if the MediaSource value has no entry in the lookup table.
            var input = this.mediaSourceLookup[(EntryPoint)value];
            var visibleMediaSource = (VisibleMediaSource)parameter;
            // The result is a bitwise test. The element is Visible when the source's flag bits
            // overlap any flag in the parameter, so a parameter of All matches every source with a
            // non-zero value.
            var hide = System.Convert.ToBoolean((int)input & (int)visibleMediaSource);
            // Despite its name, a true "hide" value returns Visible.
            return hide ? Visibility.Visible : Visibility.Collapsed;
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

        #endregion

        #region Methods

        /// <summary>
        /// Creates the value lookup used by this converter - mapping that tells it how to convert
        /// the <see cref="MediaSource"/> enum value to a visible <see cref="VisibleMediaSource"/>
        /// value.
        /// </summary>
        private void CreateMediaSourceLookup()
        {
            // The table is rebuilt for each instance. Adding a new MediaSource member needs a
            // matching entry here, or Convert throws for that member.
            this.mediaSourceLookup = new Dictionary<EntryPoint, VisibleMediaSource>();
            this.mediaSourceLookup.Add(EntryPoint.None, VisibleMediaSource.None);
            this.mediaSourceLookup.Add(EntryPoint.Itunes, VisibleMediaSource.Itunes);
            this.mediaSourceLookup.Add(EntryPoint.Wmp, VisibleMediaSource.Wmp);
            this.mediaSourceLookup.Add(EntryPoint.PicturesDesktop, VisibleMediaSource.PicturesDesktop);
            this.mediaSourceLookup.Add(EntryPoint.MusicDesktop, VisibleMediaSource.MusicDesktop);
            this.mediaSourceLookup.Add(EntryPoint.PicturesDevice, VisibleMediaSource.PicturesDevice);
            this.mediaSourceLookup.Add(EntryPoint.VideosDesktop, VisibleMediaSource.VideosDesktop);
            this.mediaSourceLookup.Add(EntryPoint.VideosDevice, VisibleMediaSource.VideosDevice);
            this.mediaSourceLookup.Add(EntryPoint.All, VisibleMediaSource.All);
        }
        #endregion
    }
}
