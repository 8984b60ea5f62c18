/*
 * Lets callers request control, block until it is granted, and check both states.
 */
namespace CalneVio.Services.Device.VolumeAutoMounter
{
public interface IVolumeMountControl
{
  bool RequestControl();

  void WaitForControl();

  bool ControlAcquired { get; }

  bool ControlRequested { get; }
}
}
