/*
 * Declares a presentation event that carries an IDevice, plus a static holder for a shared
 * IEventAggregator.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using CalneVio.Services.Device;

namespace CalneVio.Services.DeviceManager
{
    public class CurrentDeviceChangeEvent : CompositePresentationEvent<IDevice>
    {
    }

    internal class DeviceCommon
    {
        /// <summary>
        /// The private constructor prevents instances, because every member is static.
        /// </summary>
        DeviceCommon()
        {
        }

        /// <summary>
        /// Call this before reading EventAggregator, which stays null until set. A later call
        /// replaces the earlier aggregator.
        /// </summary>
        internal static void Initialize(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
        }

        /// <summary>
        /// The setter is private, so Initialize is the only way to set this.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations",
            Justification = "Until we find a better design this exception should remain.")]
        public static IEventAggregator EventAggregator { get; private set; }
    }
}
