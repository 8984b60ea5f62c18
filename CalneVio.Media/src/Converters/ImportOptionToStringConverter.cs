using System;
using System.Globalization;
using System.Windows.Data;

using CalneVio.Common.Resources;
using CalneVio.Media.ViewModel;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Will convert a DeleteAfterImportOption to a string - can specify either a description or
    /// an automation ID for the selected item.
    /// </summary>
    public class ImportOptionToStringConverter : IValueConverter
    {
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
            if (!(value is DeleteAfterImportOptions))
            {
                return null;
            }

            var importOption = (DeleteAfterImportOptions)value;

            // The cast throws if the parameter is missing or has a different type. Any other value
            // of ImportOptionConverterParameter falls through to null.
            var enumVal = (ImportOptionConverterParameter)parameter;
            switch (enumVal)
            {
                case ImportOptionConverterParameter.Description:
                    return this.GetDescription(importOption);
                case ImportOptionConverterParameter.AutomationId:
                    return this.GetAutomationId(importOption);
            }

            return null;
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

        /// <summary>
        /// Gets an automation ID for the DeleteAfterImportOption, so it can be properly isolated by our UI testing.
        /// </summary>
        /// <param name="importOption">The option to dtermine the automation ID for.</param>
        /// <returns>A string representing the automation ID.</returns>
        private string GetAutomationId(DeleteAfterImportOptions importOption)
        {
            switch (importOption)
            {
                case DeleteAfterImportOptions.KeepFiles:
                    // These IDs are used as automation identifiers, so renaming them affects
                    // anything that looks them up.
                    return "DeleteAfterImportOptionKeepFiles";
                case DeleteAfterImportOptions.DeleteFiles:
                    return "DeleteAfterImportOptionDeleteFiles";
                case DeleteAfterImportOptions.AlwaysPrompt:
                    return "DeleteAfterImportOptionAlwaysPrompt";
            }

            return null;
        }

        /// <summary>
        /// Gets a description for the DeleteAfterImportOption, so it can be properly displayed with Resources.
        /// </summary>
        /// <param name="importOption">The option to dtermine the description for.</param>
        /// <returns>A string representing the display name.</returns>
        private string GetDescription(DeleteAfterImportOptions importOption)
        {
            switch (importOption)
            {
                case DeleteAfterImportOptions.KeepFiles:
                    // The text is localized. Options with no case here get a null description.
                    return Language.___DeleteAfterImportOptionKeepFiles;
                case DeleteAfterImportOptions.DeleteFiles:
                    return Language.___DeleteAfterImportOptionDeleteFiles;
                case DeleteAfterImportOptions.AlwaysPrompt:
                    return Language.___DeleteAfterImportOptionAlwaysPrompt;
            }

            return null;
        }
    }
}
