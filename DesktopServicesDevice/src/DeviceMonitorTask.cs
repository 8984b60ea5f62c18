/*
 * Disposes a device away from the calling thread. CreateTaskDisposeDevice wraps the device in a
 * task with one operation, which disposes the device only if it implements IDisposable and then
 * drops the reference. The task is started on the thread pool before it is returned.
 */
using CalneVio.Services.Device;
using CalneVio.Services.Tasks;
using System;

internal class DeviceMonitorTask : Task
{
    private IDeviceInternal m_device;

    public DeviceMonitorTask(string name, IDeviceInternal device) : base(name)
    {
        m_device = device;
    }

    public void OperationDisposeDevice()
    {
        IDisposable disposable = m_device as IDisposable;
        if (disposable != null)
        {
            disposable.Dispose();
        }
        m_device = null;
    }

    public static Task CreateTaskDisposeDevice(IDeviceInternal device)
    {
        DeviceMonitorTask task = new DeviceMonitorTask("Dispose Device", device);
        task.AddOperation(new Operation(task.OperationDisposeDevice));
        task.RunOnThreadPool();
        return task;
    }
}
