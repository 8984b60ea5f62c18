using System.Diagnostics.CodeAnalysis;

using Torrora.Media.Device;
using Torrora.Media.DeviceAutoSync;

namespace Torrora.Media.Source.Device
{
    /// <summary>
    /// Device-specific implementation for the 'My GallaVia' / Docs data source.
    /// It does not know how to load the Data Source, see <see cref="DeviceDocsDataSourceLoader"/> for
    /// details on loading.
    /// </summary>
    public class DeviceDocsDataSource : DeviceDataSource
    {
        public DeviceDocsDataSource(
            MediaSource mediaSource, 
            IDataSourceLoader libraryLoader, 
            IGallaViaInfo device, 
            IDataSourceChangeWatcher libraryWatcher,
            ILibraryChangeDetector libraryChangeDetector)
            : base(mediaSource, libraryLoader, device, libraryWatcher, libraryChangeDetector)
        {
        }

        /// <summary>
        /// Update Document changes
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
            MessageId = "0", Justification = "We just want to cast it, we don't need to validate it yet.")]
        protected override IDeviceLibraryUpdater CreateLibraryUpdater()
        {
            // The 'as' cast gives null when Library is not a document library, and the updater's
            // constructor then fails its not-null check.
            return new DeviceDocsLibraryUpdater(Library as DeviceVisualMediaLibrary<DeviceDocument>, Device);
        }
    }
}
