using System.Runtime.CompilerServices;

// The device manager (045) consumes 042's internal device contract (IDeviceInternal's monitor, the events,
// the characteristics provider, VolumeAutoMounterController); the tests drive 042's own classes; CalneVio.exe (022)
// reaches Utilities.GetDisplayShortVersion (BundleVersionToDisplayShortVersionConverter).
[assembly: InternalsVisibleTo("CalneVio.Services.DeviceManager")]
[assembly: InternalsVisibleTo("CalneVio.Tests")]
[assembly: InternalsVisibleTo("CalneVio")]
