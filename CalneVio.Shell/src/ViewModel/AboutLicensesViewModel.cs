/*
 * Supplies the location of the licenses XML and a converter that turns a License element from that
 * XML into the text of its license file. The converter builds a file path from fixed XML
 * positions, reads the whole file and returns its text. Any failure while doing so is logged and
 * yields an empty string.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Xml;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    internal class AboutLicensesViewModel : ViewModelBase
    {
        public AboutLicensesViewModel()
        {
        }

        /// <summary>
        /// Static, so it can be reached from XAML without an instance of the view model.
        /// </summary>
        public static Uri XMLFilePath = Common.Constants.ConstantFolders.LicensesUri;
    }

    /// <summary>
    /// Reads the text of the license file described by a License element.
    /// </summary>
    public class XMLFilePathToDocumentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty for any value that is not an element named "License", and when reading
            // fails.
            string licenseText = "";
            try
            {
                var licenseElement = value as XmlElement;
                if (licenseElement != null && licenseElement.Name == "License")
                {
                    // The path is LicensesPath, then the first attribute of the parent element,
                    // then the second attribute of the License element, joined with backslashes.
                    // Attributes are taken by position, so their order in the XML matters. For
                    // example, a parent whose first attribute is "lib" and a License whose second
                    // attribute is "a.txt" give LicensesPath\lib\a.txt.
                    string licenseFile = string.Format("{0}\\{1}\\{2}",
                                                       Common.Constants.ConstantFolders.LicensesPath,
                                                       licenseElement.ParentNode.Attributes[0].Value,
                                                       licenseElement.Attributes[1].Value);
                    licenseText = File.ReadAllText(licenseFile);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing attribute, a missing parent or a missing file,
                // is logged here and the empty text is returned.
                LogService.Logger.Error("Failed to open license file", ex);
            }
            return licenseText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
