/*
 * Maps a bound boolean to a packaged image path for progress results: true gives the error image,
 * while false or null gives the done image.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Convert value to image path
    /// </summary>
    public class ProgressImageConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            string imageUri = "/CalneVio.BackupRestore;component/Resources/done.png";
            if (o != null)
            {
                // A non-null value that is not a bool makes this cast throw InvalidCastException.
                bool isBusy = (bool)o;
                if (isBusy == true)
                {
                    imageUri = "/CalneVio.BackupRestore;component/Resources/error.png";
                }
            }

            return imageUri;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            // The binding only goes one way, from the flag to an image, so converting back is
            // refused.
            throw new NotSupportedException();
        }
    }
}
