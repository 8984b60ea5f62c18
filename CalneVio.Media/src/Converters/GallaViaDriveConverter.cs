/*
 * Builds the text shown for a drive by switching on the parameter in the second binding value. The
 * text can be an internal/external name, a description that combines that name with the retail
 * capacity, the retail capacity alone, a minimum reserved size, or the size of a percentage of the
 * drive. GetCapacityValue scales byte counts by trying gigabytes, megabytes and kilobytes in turn
 * and keeping the first unit whose value reaches 1. The minimum size is then rounded up to a whole
 * number; the selected size is rounded to one decimal for gigabytes and to an integer otherwise.
 * Retail sizes come straight from SizeConverter.
 */
using System;
using System.Windows.Data;
using CalneVio.Common.Resources;
using CalneVio.Common.ViewModel.Helpers;
using Torrora.Media.Device;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Turns a drive info plus a GallaViaDriveParameter into display text for bindings. Missing
    /// or wrongly typed inputs yield null instead of throwing, except for an unknown parameter
    /// value.
    /// </summary>
    public class GallaViaDriveConverter : IMultiValueConverter
    {
        /// <summary>
        /// These are the units GetCapacityValue can pick; anything other than Gb or Mb is shown
        /// with the KB label.
        /// </summary>
        private enum DriveCapacityUnits
        {
            Gb,
            Mb,
            Kb
        }

        /// <summary>
        /// Convert the drive info into a string.
        /// </summary>
        /// <param name="values">The IGallaViaDriveInfo object.</param>
        /// <param name="targetType">The target type is string.</param>
        /// <param name="parameter">The conversion parameter for this converter.</param>
        /// <param name="culture">The current application culture.</param>
        /// <returns>String containing information about the drive.</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            // A binding with fewer than two values cannot supply both drive and parameter, so it
            // yields null rather than failing.
            if (values == null || values.Length < 2)
            {
                return null;
            }

            IGallaViaDriveInfo value = values[0] as IGallaViaDriveInfo;
            if (value == null || !(values[1] is GallaViaDriveParameter))
            {
                return null;
            }

            GallaViaDriveParameter valueType = (GallaViaDriveParameter)values[1];

            switch (valueType)
            {
                // AutomationId uses the drive's own GetDriveDescription, not the localized
                // description that this converter builds below.
                case GallaViaDriveParameter.AutomationId:
                    return value.GetDriveDescription();

                case GallaViaDriveParameter.DriveDescription:
                    return GetDriveDescription(value);

                case GallaViaDriveParameter.DriveName:
                    return value.Internal ? Language.___Internal : Language.___External;

                case GallaViaDriveParameter.MinimumCapacity:
                    return GetDriveMinimumCapacity(value);

                case GallaViaDriveParameter.MaximumCapacity:
                    return GetDriveRetailCapacity(value);

                case GallaViaDriveParameter.SelectedCapacity:
                    // SelectedCapacity needs exactly three values, the third being a double
                    // treated as a percent, so 25 means a quarter; a boxed int or any other type
                    // yields null.
                    if (values.Length != 3 || !(values[2] is double))
                    {
                        return null;
                    }
                    double percentage = (double)values[2];

                    return GetDriveSelectedCapacity(value, percentage);

                default:
                    // Any parameter value not listed above throws instead of returning null.
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Get the drive description for the given GallaVia drive info.
        /// </summary>
        /// <param name="drive">The drive info to get the description from.</param>
        /// <returns>The drive description.</returns>
        private string GetDriveDescription(IGallaViaDriveInfo drive)
        {
            string retailCapacity;
            // The retail capacity text is derived from InternalCapacity, whereas the selected-size
            // calculation uses Capacity.
            GetRetailCapacityValue(drive.Space.InternalCapacity, out retailCapacity);
            
            string format = Language.___DriveDescriptionFormat;
            return string.Format(format, drive.Internal ? Language.___Internal : Language.___External, retailCapacity);
        }

        private string GetDriveMinimumCapacity(IGallaViaDriveInfo drive)
        {
            //special case - if 0, the message returned by the GetCapacityValue is a bit odd, so handle it separatelly
            if (drive.MinimumReservedSpace == 0)
            {
                // Zero is printed as 0, with the unit taken from the retail capacity text by
                // GetDriveCapacityUnit.
                string units = GetDriveCapacityUnit(drive);
                return string.Format(Language.___DriveCapacityFormat, drive.MinimumReservedSpace, units);
            }

            double capacityValue;
            DriveCapacityUnits unit;
            // Passing true makes GetCapacityValue round the scaled value up to a whole number, so
            // a scaled 1.23 becomes 2.
            GetCapacityValue(drive.MinimumReservedSpace, out capacityValue, out unit, true);

            string unitsFormat = GetFormatCorrespondingToUnit(unit, Language.___GB, Language.___MB, Language.___KB);
            return string.Format(Language.___DriveCapacityFormat, capacityValue, unitsFormat);
        }

        private void GetRetailCapacityValue(double byteValue, out string strValue)
        {
            // The cast to long drops any fractional byte before SizeConverter formats the value.
            long value = (long)byteValue;
            strValue = SizeConverter.GetFormattedRetailSize(value);
        }

        private string GetDriveRetailCapacity(IGallaViaDriveInfo drive)
        {
            string retailCapacity;
            GetRetailCapacityValue(drive.Space.InternalCapacity, out retailCapacity);
            return retailCapacity;
        }

        private string GetDriveSelectedCapacity(IGallaViaDriveInfo drive, double percentage)
        {
            // For example, a Capacity of 16,000,000,000 bytes at 25 percent gives 4,000,000,000
            // bytes before scaling.
            double selectedDriveCapacity = drive.Capacity * percentage / 100;
            double unitValue;
            DriveCapacityUnits unit;

            GetCapacityValue(selectedDriveCapacity, out unitValue, out unit, false);

            string unitText = GetFormatCorrespondingToUnit(unit, Language.___GB, Language.___MB, Language.___KB);
            // Comparing the label text shows which unit was chosen. Math.Round's default midpoint
            // rule rounds halves to even, so 2.5 MB is shown as 2.
            if (unitText == Language.___GB)
            {
                //if we are using GB, then round it up to one decimal point - otherwise round it up to integer
                unitValue = Math.Round(unitValue, 1);
            }
            else
            {
                unitValue = Math.Round(unitValue);
            }

            return string.Format(Language.___DriveCapacityFormat, unitValue, unitText);
        }

        private string GetDriveCapacityUnit(IGallaViaDriveInfo drive)
        {
            string strValue = GetDriveRetailCapacity(drive);
            // The second space-separated token of the retail text is taken as the unit, which fits
            // text shaped as a number, a space and a unit; text without a space falls back to the
            // localized GB label.
            string[] texts = strValue.Split(new[] { ' ' });
            
            return texts.Length > 1 ? texts[1] : Language.___GB;
        }

        private string GetFormatCorrespondingToUnit(DriveCapacityUnits units, string gBFormat, string mBFormat, string kBFormat)
        {
            switch (units)
            {
                case DriveCapacityUnits.Gb:
                    return gBFormat;

                case DriveCapacityUnits.Mb:
                    return mBFormat;

                default:
                    return kBFormat;
            }
        }

        private void GetCapacityValue(double byteValue, out double unitValue, out DriveCapacityUnits unit, bool roundCapacityValue)
        {
            Func<long, double>[] sizeConvertors = { SizeConverter.ToGigaBytes, SizeConverter.ToMegaBytes, SizeConverter.ToKiloBytes };
            DriveCapacityUnits[] capacityUnits = { DriveCapacityUnits.Gb, DriveCapacityUnits.Mb, DriveCapacityUnits.Kb };
            unitValue = 0;
            unit = DriveCapacityUnits.Gb;

            long longByteValue = (long)byteValue;

            // For example, if ToGigaBytes returns 0.5 and ToMegaBytes returns 512, the loop stops
            // at Mb with 512; values are rounded to two decimals only once a unit is chosen.
            for (int i = 0; i < capacityUnits.Length; i++)
            {
                unitValue = sizeConvertors[i](longByteValue);
                if (unitValue >= 1)
                {
                    unitValue = Math.Round(unitValue, 2);
                    unit = capacityUnits[i];
                    break;
                }
            }

            if (roundCapacityValue)
            {
                // Ceiling is applied after the two-decimal rounding, so 3.001 first becomes 3.00
                // and stays 3, while 3.01 becomes 4.
                unitValue = Math.Ceiling(unitValue);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
