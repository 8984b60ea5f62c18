/*
 * Lists the device software found in the machine registry for the about dialog. The constructor
 * opens the installer key under LocalMachine and adds one DeviceSoftwareInfo, named by that
 * subkey's "Description" value, for each subkey except "Desktop" and "Media Sync". If the key is
 * missing, or no subkeys remain after the filter, LoadContentError sets a localized "nothing
 * installed" message and greys the view's loading text.
 */
using System.Collections.ObjectModel;
using Microsoft.Win32;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.ViewModel
{
    public class DeviceSoftwareInfo
    {
        public DeviceSoftwareInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    public class AboutDeviceSoftwareViewModel : ViewModelBase
    {
        public string NoContentString { get; set; }

        public AboutDeviceSoftwareView CurrentView { get; set; }

        /// <summary>
        /// The view is passed in so LoadContentError can restyle its LoadingContentMsg text block.
        /// </summary>
        public AboutDeviceSoftwareViewModel(AboutDeviceSoftwareView view)
        {
            CurrentView = view;
            DeviceSoftware = new ObservableCollection<DeviceSoftwareInfo>();
            RegistryKey swVersionKey = Registry.LocalMachine.OpenSubKey(CalneVio.Common.Constants.RegistryPaths.InstallerPath);
            if (swVersionKey != null)
            {
                string[] subkeyNames = swVersionKey.GetSubKeyNames();
                foreach (string subkeyName in subkeyNames)
                {
                    // The names are compared with an exact, case-sensitive match, so "desktop"
                    // would not be filtered out.
                    if (!subkeyName.Equals("Desktop") && !subkeyName.Equals("Media Sync"))
                    {
                        RegistryKey subKey = swVersionKey.OpenSubKey(subkeyName);
                        // If a subkey has no "Description" value, GetValue returns null and the
                        // row gets a null name.
                        var softwareInfo = new DeviceSoftwareInfo((string) subKey.GetValue("Description"));
                        DeviceSoftware.Add(softwareInfo);
                    }
                }
            }
            if (DeviceSoftware.Count == 0)
            {
                LoadContentError();
            }
        }

        /// <summary>
        /// NoContentString is a plain auto-property, so the change is announced by hand after it is
        /// set. The null check on CurrentView lets this run when there is no view.
        /// </summary>
        internal void LoadContentError()
        {
            NoContentString = Resources.Language.NoInstalledDeviceSoftware;
            if (CurrentView != null)
            {
                CurrentView.LoadingContentMsg.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty,
                                                                   "FadedTextColorBrush");
            }
            OnPropertyChanged("NoContentString");
        }

        public ObservableCollection<DeviceSoftwareInfo> DeviceSoftware { get; set; }
    }
}
