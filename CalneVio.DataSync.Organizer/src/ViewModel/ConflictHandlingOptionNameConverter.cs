/*
 * One-way WPF converter from a ConflictHandlingOption value to a localized label. The resource
 * names differ from the member names: TorroraWins shows the Desktop label, Identical the Include
 * label and Ignore the Exclude label.
 */
using System;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    using PiSynch = CalneVio.DataSync.PiSynchFacade;
    using Resources = CalneVio.DataSync.Organizer.Resources;
    using System.Windows.Data;

    public class ConflictHandlingOptionNameConverter: IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or any other value type throws NotSupportedException.
            if (value is PiSynch.ConflictHandlingOption)
            {
                switch ((PiSynch.ConflictHandlingOption)value)
                {
                    case PiSynch.ConflictHandlingOption.DeviceWins:
                        return Resources.Language.ConflictResolveOptionDevice;
                    case PiSynch.ConflictHandlingOption.Identical:
                        return Resources.Language.ConflictResolveOptionInclude;
                    case PiSynch.ConflictHandlingOption.Ignore:
                        return Resources.Language.ConflictResolveOptionExclude;
                    case PiSynch.ConflictHandlingOption.Notify:
                        return Resources.Language.ConflictResolveOptionNotify;
                    case PiSynch.ConflictHandlingOption.TorroraWins:
                        return Resources.Language.ConflictResolveOptionDesktop;
                    default:
                        // Members without a case throw NotImplementedException, so each new member
                        // needs an entry here.
                        throw new NotImplementedException();
                }
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; converting back always throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
