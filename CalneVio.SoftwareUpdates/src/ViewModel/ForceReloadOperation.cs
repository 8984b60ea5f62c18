using System;
using System.Threading;
using System.Windows.Input;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;
using CalneVio.SoftwareUpdates.Model;

namespace CalneVio.SoftwareUpdates.ViewModel
{
    /// <summary>
    /// The force reload of a device view's device: its software is loaded again (the best bundle for
    /// the device) by a SoftwareUpdateOperation; one reload runs at a time.
    /// </summary>
    public class ForceReloadOperation
    {
        /// <summary>True from the start of a reload until its operation completes.</summary>
        public bool IsForceReloadInExecution { get; private set; }

        /// <summary>The device being reloaded (null when none is).</summary>
        public IDevice TargetDevice { get; private set; }

        /// <summary>Reloads the software of the view's device; <paramref name="onComplete"/> runs when it ends.</summary>
        public void ExecuteForceReload(IDeviceViewModel deviceViewModel, Action onComplete)
        {
            IsForceReloadInExecution = true;
            TargetDevice = deviceViewModel.Device;

            var operation = new SoftwareUpdateOperation(TargetDevice, deviceViewModel, null, null, null, new ProgressViewModel(),
                (success, errors, warnings, newVersion, cancelCalled, loaderUpgrading) =>
                {
                    foreach (string error in errors)
                    {
                        LogService.Logger.ErrorFormat("Force reload: {0}", error);
                    }
                    IsForceReloadInExecution = false;
                    TargetDevice = null;
                    CommandManager.InvalidateRequerySuggested();
                    if (onComplete != null)
                        onComplete();
                });
            operation.Execute(CancellationToken.None);
        }
    }
}
