/*
 * Adds helpers on a Unity container: publishing a composite presentation event through the
 * container's event aggregator, and checking whether a type can be resolved. The checks work by
 * attempting a full resolve.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Microsoft.Practices.Unity
{
    public static class UnityContainerExtensions
    {
        public static void RaiseEvent<TEvent, TPayload>(this IUnityContainer container, TPayload payload)
            where TEvent : CompositePresentationEvent<TPayload>
        {
            IEventAggregator eventAggregator = container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<TEvent>().Publish(payload);
        }

        public static T Resolve<T>(IUnityContainer container)
        {
            return container.Resolve<T>();
        }

        public static bool IsRegistered<T>(this IUnityContainer container)
        {
            try
            {
                // The resolved instance is discarded. Any exception from the resolve, whatever its
                // cause, is reported as false.
                container.Resolve<T>();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool TryResolve<T>(this IUnityContainer container, out T registeredInstance)
            where T : class
        {
            registeredInstance = default(T);
            try
            {
                registeredInstance = container.Resolve<T>();
            }
            catch
            {
            }

            // Returns false both when Resolve throws and when it returns null, and on failure
            // registeredInstance is left null.
            return ((registeredInstance != null));
        }

    }
}
