/*
 * One-way WPF converter from a ConfirmationOption value to its localized label in
 * Resources.Language.
 */
using System;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    using PiSynch = CalneVio.DataSync.PiSynchFacade;
    using Resources = CalneVio.DataSync.Organizer.Resources;
    using System.Windows.Data;

    public class ConfirmationOptionNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or a value of any other type throws NotSupportedException rather than producing
            // a fallback label.
            if (value is PiSynch.ConfirmationOption)
            {
                switch ((PiSynch.ConfirmationOption)value)
                {
                    case PiSynch.ConfirmationOption.AnyChange:
                        return Resources.Language.ChangeConfirmOptionAny;
                    case PiSynch.ConfirmationOption.DeleteOnly:
                        return Resources.Language.ChangeConfirmOptionDeleteOnly;
                    case PiSynch.ConfirmationOption.DontConfirm:
                        return Resources.Language.ChangeConfirmOptionDontAsk;
                    // Any ConfirmationOption value without a case here throws
                    // NotImplementedException, so a newly added member needs its own case and
                    // resource string.
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The conversion is one-way; any attempt to write back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
