namespace CalneVio.Common.Models
{
  using System.Threading;

  using CalneVio.Common.ViewModel;
  using CalneVio.Services.Device;

  /// <summary>
  /// View Model for the New Device Prep UI. 
  /// </summary>
  public class DeviceSwitchNewDevicePrepViewModel : ViewModelBase
  {
    /// <summary>
    /// Prep Handler Delegate.
    /// </summary>
    /// <param name="device">The device.</param>
    /// <param name="cts">An offical .NET Cancellation Token. Passes the Cancellation Token down to the Proxies.</param>
    /// <param name="token">A main-thread sync context token are worker threads can post errors back to main thread UI.</param>
    public delegate void NewDevicePrepHandler(IDevice device, CancellationToken cts, object  token);

    /// <summary>
    /// Gets or sets the New Device Prep Functor
    /// </summary>
    /// <value>
    /// The New Device Prep Functor.
    /// </value>
    public NewDevicePrepHandler NewDevicePrepFunctor { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceSwitchNewDevicePrepViewModel"/> class.
    /// </summary>
    /// <param name="prepHandler">The prep handler.</param>
    public DeviceSwitchNewDevicePrepViewModel(NewDevicePrepHandler prepHandler)
    {
      // Null is accepted here and only checked when prep is performed.
      NewDevicePrepFunctor = prepHandler;
    }

    /// <summary>
    /// The main actor in kicking off the prep tasks.
    /// </summary>
    /// <param name="destinationDevice">the device we are prepping.</param>
    /// <param name="cts">An offical .NET Cancellation Token. Passes the Cancellation Token down to the Proxies.</param>
    /// <param name="token">A main-thread sync context token are worker threads can post errors back to main thread UI.</param>
    public virtual void PerformNewDevicePrep(IDevice destinationDevice, CancellationToken cts, object token)
    {
      // A null handler makes this call a no-op, so a view model built without one can still be
      // asked to prep without throwing.
      if (NewDevicePrepFunctor != null)
      {
        // The handler runs on the calling thread; cancellation and error reporting depend entirely
        // on it honouring cts and posting through token.
        NewDevicePrepFunctor(destinationDevice, cts, token);
      }
    }
  }
}
