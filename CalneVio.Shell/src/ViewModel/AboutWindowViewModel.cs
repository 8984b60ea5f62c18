using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using CalneVio.Common;
using CalneVio.Shell.Resources;
using CalneVio.Shell.Views;
using CalneVio.Common.ViewModel;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// Formats a version for display in the about window.
    /// </summary>
    public class VersionConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not a Version gives null, so nothing is shown.
        /// </summary>
        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            string versionText = null;
            var version = o as Version;
            if (version != null)
            {
                // The version text is placed into the localized AboutVersion format string.
                versionText = string.Format(Language.AboutVersion, version.ToString());
            }
            return versionText;
        }

        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class AboutWindowViewModel : ViewModelBase
    {
        #region Private Fields
        private readonly AboutWindowView _view;
        #endregion

        #region Public Commands

        public CommandBase ViewDetailsCommand { get; private set; }

        public CommandBase ViewLicensesCommand { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Collects version, release date, bundle number and variant name once, when the window is
        /// created.
        /// </summary>
        public AboutWindowViewModel(AboutWindowView view)
        {
            _view = view;

            // Get the version of the Window within which this code is running
            // Formalities: firstly we need to get the assembly in which the class is being run
            Assembly execAssembly = Assembly.GetExecutingAssembly();

            // Now that we know the assembly, we can get it's name
            // we can then ask that name for its formal version number directly
            Version = execAssembly.GetName().Version;

            // Get BundleNumber
            string bundleString = Assembly.GetExecutingAssembly().Location;

            // Get the base bundle number for the app.
            if (!string.IsNullOrEmpty(bundleString))
            {
                // The release date is the date part of the running assembly's file creation time
                // on this machine.
                var bundleInfo = new FileInfo(bundleString);
                ReleaseDate = bundleInfo.CreationTime.Date;
                // The bundle number is set only when the assembly location is known; otherwise it
                // stays 0 and the release date stays at DateTime's default.
                BundleNumber = App.DesktopBundleNumber;
            }

            // Attach the actions for the commands
            ViewDetailsCommand = new CommandBase(p => ViewDetailsExecute());
            ViewLicensesCommand = new CommandBase(p => LicensesDetailsExecute());
            VariantInfo = App.ProductVariantName;
        }
        #endregion

        #region Public Properties
        public DateTime ReleaseDate { get; private set;}
        public int BundleNumber { get; private set; }
        /// <summary>
        /// Can be set from the product variant, or manually here
        /// </summary>
        public string VariantInfo { get; private set; }
        public Version Version { get; private set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Both detail windows are modal and owned by the about window so they stay in front of it.
        /// </summary>
        internal void ViewDetailsExecute()
        {
            var aboutComponentView = new AboutComponentWindowView {Owner = _view};
            aboutComponentView.ShowDialog();
        }

        internal void LicensesDetailsExecute()
        {
            var aboutLicensesView = new AboutLicensesView { Owner = _view };
            aboutLicensesView.ShowDialog();
        }
        #endregion
    }
}
