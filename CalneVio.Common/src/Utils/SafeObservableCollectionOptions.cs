/*
 * Groups the options for a dispatcher-aware observable collection: whether bulk removals combine
 * into one reset, the item count that triggers that reset, and the dispatcher priority used. Two
 * shared presets set the same threshold and combining, and differ only in priority, Normal against
 * Background.
 */
namespace CalneVio.Common.Utils
{
    using System.Windows.Threading;

    public class SafeObservableCollectionOptions
    {
        /// <summary>
        /// This preset is shared, and its properties are settable, so changing a property here
        /// alters the behavior of every user of Default.
        /// </summary>
        public static SafeObservableCollectionOptions Default = new SafeObservableCollectionOptions
                                                                {
                                                                    CombinedInvokeEnabled = true,
                                                                    ResetThreshold = DefaultResetThreshold,
                                                                    DispatcherPriority = DispatcherPriority.Normal
                                                                };

        public static SafeObservableCollectionOptions LowerPriority = new SafeObservableCollectionOptions
                                                                      {
                                                                          CombinedInvokeEnabled = true,
                                                                          ResetThreshold = DefaultResetThreshold,
                                                                          DispatcherPriority = DispatcherPriority.Background
                                                                      };

        /// <summary>
        /// This works in the presets above only because it is a const: a static readonly field
        /// declared here would still read zero while those earlier initializers run.
        /// </summary>
        private const int DefaultResetThreshold = 10;

        // Should we fire a reset if we remove more than 10 (threshold) items.
        public bool CombinedInvokeEnabled { get; set; }

        public int ResetThreshold { get; set; }

        public DispatcherPriority DispatcherPriority { get; set; }
    }
}
