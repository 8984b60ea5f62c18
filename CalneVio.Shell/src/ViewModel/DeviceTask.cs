using System;
using System.Threading;
using CalneVio.Services.Device;
using CalneVio.Services.Tasks;
using LogService = CalneVio.Services.Logging.LogService;

namespace CalneVio.Shell.ViewModel
{
    /// <summary>
    /// A task whose operations run on the device: each one acquires the device for its client (priority, timeout,
    /// transport as given) and runs while the device is held. A refused or failed acquisition, or an operation that
    /// throws, fails the task.
    /// </summary>
    public class DeviceTask : Task
    {
        private readonly IDevice _device;
        private readonly IDeviceClient _client;
        private readonly int _priority;
        private readonly int _timeoutMilliseconds;
        private readonly TransportType _transport;

        public DeviceTask(string name, IDevice device, IDeviceClient client, int priority, int timeoutMilliseconds, TransportType transport)
            : base(name, LogService.Logger)
        {
            _device = device;
            _client = client;
            _priority = priority;
            _timeoutMilliseconds = timeoutMilliseconds;
            _transport = transport;
        }

        public void AddDeviceOperation(DeviceTaskOperation operation)
        {
            AddOperation(new Operation(() => RunOnDevice(operation)));
        }

        private void RunOnDevice(DeviceTaskOperation operation)
        {
            DeviceAcquireResult acquired = DeviceAcquireResult.ErrorUnknown;
            Exception failure = null;

            using (var done = new ManualResetEvent(false))
            {
                // The device is held while the callback runs, so the operation runs inside it.
                DeviceAcquireResult requested = _device.AcquireDeviceRequest(_client, _priority, _timeoutMilliseconds, _transport,
                    (device, token, result) =>
                    {
                        acquired = result;
                        try
                        {
                            if (result == DeviceAcquireResult.Ok)
                            {
                                operation(device, token);
                            }
                        }
                        catch (Exception ex)
                        {
                            failure = ex;
                        }
                        finally
                        {
                            done.Set();
                        }
                    });

                if (requested != DeviceAcquireResult.Ok)
                {
                    throw new InvalidOperationException(string.Format("[{0}] Device request refused: {1}", Name, requested));
                }

                done.WaitOne();
            }

            if (failure != null)
            {
                throw new InvalidOperationException(string.Format("[{0}] Device operation failed", Name), failure);
            }

            if (acquired != DeviceAcquireResult.Ok)
            {
                throw new InvalidOperationException(string.Format("[{0}] Device not acquired: {1}", Name, acquired));
            }
        }
    }
}
