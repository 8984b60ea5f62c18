/*
 * Maps a TaskStatus to an image URL, display text or visibility, chosen by a
 * TaskStatusConverterReturnType passed as the converter parameter. A value that is not a
 * TaskStatus, or a parameter that is not that enum, yields null. A plain string parameter from
 * XAML such as "ImageUrl" therefore produces null rather than a URL.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel;
using TaskStatus = CalneVio.Common.ViewModel.TaskStatus;

namespace CalneVio.Common.Converters
{
    public class TaskStatusConverter : IValueConverter
    {
        const string ActiveImageUrl = @"/CalneVio.Common;Component/Resources/ActiveTask.png"; //Not used
        const string CancelImageUrl = @"/CalneVio.Common;Component/Resources/CancelTask.png";//Not used
        const string DoneImageUrl = @"/CalneVio.Common;Component/Resources/DoneTask.png"; //Not used
        const string PendingImageUrl = @"/CalneVio.Common;Component/Resources/PendingTask.png";//Not used
        const string FailedImageUrl = @"/CalneVio.Common;Component/Resources/FailedTask.png";//Not used
        /// <summary>
        /// The only URL the converter returns, for tasks finished with warnings.
        /// </summary>
        const string DoneWithWarningsImageUrl = @"/CalneVio.Common;Component/Resources/Alert.png";

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TaskStatus))
                return null;

            TaskStatus status = (TaskStatus)value;

            // The parameter must be the boxed enum value itself; no parsing from text is done.
            if (!(parameter is TaskStatusConverterReturnType))
                return null;

            TaskStatusConverterReturnType converterReturnType = (TaskStatusConverterReturnType)parameter;

            switch (converterReturnType)
            {
                case TaskStatusConverterReturnType.ImageUrl:
                    return GetImageUrl(status);
                case TaskStatusConverterReturnType.StatusText:
                    return GetCurrentStatusText(status);
                case TaskStatusConverterReturnType.Visibility:
                    return GetStatusVisibilty(status);
            }

            // Reached for a return type value that has no case above.
            return null;
        }

        private object GetCurrentStatusText(TaskStatus status)
        {
            switch (status)
            {
                // Done and DoneWithWarnings share one text, so text alone does not tell them
                // apart; GetImageUrl is where they differ.
                case TaskStatus.Done:
                    return Language.TaskStateDone;
                case TaskStatus.DoneWithWarnings:
                    return Language.TaskStateDone;
                case TaskStatus.Active:
                    return Language.TaskStateActive;
                case TaskStatus.Failed:
                    return Language.TaskStateFailed;
                default:
                    // Any other status gets null text.
                    return null;
            }
        }

        private string GetImageUrl(TaskStatus status)
        {
            switch (status)
            {
                case TaskStatus.DoneWithWarnings:
                    return DoneWithWarningsImageUrl;
            }
            // Every status except DoneWithWarnings gets an empty string, not null.
            return string.Empty;
        }

        private Visibility GetStatusVisibilty(TaskStatus status)
        {
            switch (status)
            {
                case TaskStatus.Active:
                    return Visibility.Visible;
                // Only Active is shown; every other status collapses and takes no layout space.
                default: return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
