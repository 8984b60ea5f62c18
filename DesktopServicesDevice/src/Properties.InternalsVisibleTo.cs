using System.Runtime.CompilerServices;

// The device manager (CalneVio.Services.DeviceManager) consumes DesktopServicesDevice's internal device contract (IDeviceInternal's monitor, the events,
// the characteristics provider, VolumeAutoMounterController); the tests drive DesktopServicesDevice's own classes; CalneVio.exe (CalneVio.Shell)
// reaches Utilities.GetDisplayShortVersion (BundleVersionToDisplayShortVersionConverter).
[assembly: InternalsVisibleTo("CalneVio.Services.DeviceManager")]
[assembly: InternalsVisibleTo("CalneVio.Tests")]
[assembly: InternalsVisibleTo("CalneVio")]
