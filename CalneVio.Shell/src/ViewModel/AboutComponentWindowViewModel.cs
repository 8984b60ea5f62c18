/*
 * Builds the rows of a component-version list for the about dialog, plus a converter that sizes
 * one list column to fill the leftover width. The view model fills an ObservableCollection of
 * ComponentInfo entries once, in its constructor, and the list shows them in the order they were
 * added. Each entry has a ComponentType: Header rows carry a localized title and no version,
 * Normal rows carry a name and the version text from Utilities.GetFileInfo, and a Seperator row
 * has neither. StarWidthConverter reads the ListView's width and its GridView columns, so it must
 * be given the ListView itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Gives the width left in a list view after all columns with a fixed width.
    /// </summary>
    public class StarWidthConverter : IValueConverter
    {
        /// <summary>
        /// Starts from the ListView's Width and subtracts every column whose Width is a number,
        /// then takes off 10 more. Auto-sized columns have NaN width and are skipped. Example: a
        /// width of 400 with columns of 100, 150 and NaN gives 400 - 250 - 10 = 140.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var listView = value as ListView;
            double width = listView.Width;
            var gridView = listView.View as GridView;
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                if (!double.IsNaN(gridView.Columns[i].Width))
                {
                    width -= gridView.Columns[i].Width;
                }
            }
            return width - 10;
        }

        /// <summary>
        /// The conversion is one-way, so the value sent back is null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Holds one row of the component list; Name and Version are null on the rows that do not need
    /// them.
    /// </summary>
    public class ComponentInfo
    {
        public ComponentInfo(string name, string version, ComponentType type)
        {
            Name = name;
            Version = version;
            Type = type;
        }

        public string Name { get; set; }

        public string Version { get; set; }

        public ComponentType Type { get; set; }
    }

    public class AboutComponentWindowViewModel : ViewModelBase
    {
        public AboutComponentWindowViewModel()
        {
            // Rows are added in display order: a communication header, five Normal rows, a
            // separator, then an application-loader header and one Normal row.
            ComponentVersions = new ObservableCollection<ComponentInfo>();
            //COMMUNICATION COMPONENTS
            ComponentVersions.Add(new ComponentInfo(Resources.Language.AboutComponentCommunication, null, ComponentType.Header));
            ComponentVersions.Add(new ComponentInfo("GallaVia Device Manager", Common.Utils.Utilities.GetFileInfo(Common.Utils.Utilities.InstalledComponents.GallaViaDeviceManager), ComponentType.Normal));
            ComponentVersions.Add(new ComponentInfo("BBDevMgr", Common.Utils.Utilities.GetFileInfo(Common.Utils.Utilities.InstalledComponents.BBDevMgr), ComponentType.Normal));
            ComponentVersions.Add(new ComponentInfo("TORRORA USB Driver", Common.Utils.Utilities.GetFileInfo(Common.Utils.Utilities.InstalledComponents.RIMUSBDriver), ComponentType.Normal));
            ComponentVersions.Add(new ComponentInfo("TORRORA USB Serial Driver", Common.Utils.Utilities.GetFileInfo(Common.Utils.Utilities.InstalledComponents.RIMUSBSerialDriver), ComponentType.Normal));
            ComponentVersions.Add(new ComponentInfo("PlayBook RNDIS Driver Interface", Common.Utils.Utilities.GetFileInfo(Common.Utils.Utilities.InstalledComponents.PBRNDISDriverInterface), ComponentType.Normal));
            ComponentVersions.Add(new ComponentInfo(null, null, ComponentType.Seperator));

            //APPLICATION LOADER COMPONENTS
            ComponentVersions.Add(new ComponentInfo(Resources.Language.AboutComponentAppLoader, null, ComponentType.Header));
            ComponentVersions.Add(new ComponentInfo("Application loader", Common.Utils.Utilities.GetFileInfo(Common.Utils.Utilities.InstalledComponents.ApplicationLoader), ComponentType.Normal));
        }
        public ObservableCollection<ComponentInfo> ComponentVersions { get; set; }
    }
}
