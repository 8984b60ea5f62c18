/*
 * Two one-way WPF value converters read the State and PerimeterType of an IDatabaseInformation
 * binding source and turn them into UI values. One decides whether a status element is visible and
 * the other picks the localized message it shows. Both treat a Valid state as having nothing to
 * report, and a null source gives Visible and no text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using CalneVio.BackupRestore.Resources;
using CalneVio.Services.Device.BackupRestore;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Any state other than Valid, or a null value, gives Visible; only a Valid database gives
    /// Collapsed.
    /// </summary>
    public class CategoryStateVisibilityConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            if (o != null)
            {
                // This is a direct cast, so a non-null value of another type throws
                // InvalidCastException.
                IDatabaseInformation database = (IDatabaseInformation)o;

                if (database.State == CategoryState.Valid)
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            // Only source-to-target binding is supported.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Returns null when the value is null, the state is Valid, or no branch below assigns text.
    /// </summary>
    public class CategoryStateTextConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            String s = null;

            if (o != null)
            {
                IDatabaseInformation database = (IDatabaseInformation)o;

                if (database.State != CategoryState.Valid)
                {
                    // WorkspaceMissed produces text only for a Workspace perimeter; for any other
                    // perimeter s stays null, while the visibility converter still shows the
                    // element.
                    if (database.State == CategoryState.WorkspaceMissed)
                    {
                        if (database.PerimeterType == CategoryPerimeterType.Workspace)
                        {
                            s = Language.RestoreWorkspaceNotConfig;
                        }
                    }
                    else
                    {
                        // The switch has no default, so states not listed here leave s null.
                        switch (database.State)
                        {
                            case CategoryState.BbidRequired:
                                s = Language.CategoryBBIDRequired;
                                break;
                            case CategoryState.InvalidHardkeyVersion:
                                s = Language.CategoryHardLocker;
                                break;
                            case CategoryState.PolicyDisallowed:
                                s = Language.CategoryPolicyDisallowed;
                                break;
                            case CategoryState.EnterpriseKeyIdMissed:
                                // With a Bbid perimeter a missing key is reported as a required
                                // BBID, so EnterpriseKeyIdMissed with Bbid gives
                                // CategoryBBIDRequired.
                                if (database.PerimeterType == CategoryPerimeterType.Bbid)
                                {
                                    s = Language.CategoryBBIDRequired;
                                }
                                else
                                {
                                    s = Language.CategoryKeyIdMissed;
                                }
                                break;
                            case CategoryState.WorkspaceKeyIdMissMatched:
                                if (database.PerimeterType == CategoryPerimeterType.Bbid)
                                {
                                    s = Language.CategoryBBIDMissMatched;
                                }
                                else
                                {
                                    s = Language.CategoryWorkKeyIdMissMatched;
                                }
                                break;
                            // Unlike the workspace mismatch case, this gives the BBID mismatch
                            // text whatever the perimeter type.
                            case CategoryState.EnterpriseKeyIdMissMatched:
                                s = Language.CategoryBBIDMissMatched;
                                break;
                            case CategoryState.Unknown:
                                s = Language.CategoryUnknown;
                                break;
                        }
                    }
                }
            }

            return s;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            // Only source-to-target binding is supported.
            throw new NotSupportedException();
        }
    }
}
