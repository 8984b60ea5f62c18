using System.Runtime.CompilerServices;

// The Shell (CalneVio.exe) drives the device manager and its devices directly
// (MyGallaViaViewModel: DeviceManager.SetCurrentDevice/ForgetDevice/Start/Stop, Device.Connect/Disconnect).
[assembly: InternalsVisibleTo("CalneVio")]
