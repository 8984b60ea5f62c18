using System;

namespace CalneVio.Common.ViewModel
{
    /// <summary>
    /// Held while an operation blocks the device's UI (AcquireGlobalOperationUILock); disposing
    /// it releases the UI.
    /// </summary>
    public interface IGlobalOperationUILock : IDisposable
    {
    }
}
