/*
 * Maps each of the four TorroraResolutionOptions members to a resource string from
 * Resources.Language, with two labels shared with ConflictHandlingOptionNameConverter. It
 * tolerates values of other types but rejects the reverse direction.
 */
using System;

namespace CalneVio.DataSync.Organizer.ViewModel
{
    using PiSynch = CalneVio.DataSync.PiSynchFacade;
    using Resources = CalneVio.DataSync.Organizer.Resources;
    using System.Windows.Data;

    /// <summary>
    /// One-way converter from TorroraResolutionOptions to a localized label, sharing the Include
    /// and Exclude strings with the conflict handling converter.
    /// </summary>
    public class TorroraResolutionOptionsNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value of any other type, including null, returns null instead of throwing, unlike
            // the other name converters here.
            if (value is PiSynch.TorroraResolutionOptions)
            {
                switch ((PiSynch.TorroraResolutionOptions)value)
                {
                    case PiSynch.TorroraResolutionOptions.AskPerConflict:
                        // AskPerConflict uses the device per-conflict label, and
                        // AskForDesktopPerConflict uses the desktop one.
                        return Resources.Language.ConflictResolveOptionDevicePerConflict;
                    case PiSynch.TorroraResolutionOptions.Identical:
                        return Resources.Language.ConflictResolveOptionInclude;
                    case PiSynch.TorroraResolutionOptions.Ignore:
                        return Resources.Language.ConflictResolveOptionExclude;
                    case PiSynch.TorroraResolutionOptions.AskForDesktopPerConflict:
                        return Resources.Language.ConflictResolveOptionDesktopPerConflict;
                    default:
                        // A member without a case throws NotImplementedException, so new members
                        // need an entry here.
                        throw new NotImplementedException();
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; ConvertBack always throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
