// Stand-in for the Unity 1.2 container-extension names (Microsoft.Practices.Unity extension base
// classes and Microsoft.Practices.ObjectBuilder2 helpers) that the project's own extensions derive
// from. The container itself is NuGet's Unity 5 (see UnityContainer.cs); it has its own default
// behaviour and build plans, so these bases only give an extension its context.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Practices.Unity
{
    public class RegisterInstanceEventArgs : EventArgs
    {
        public RegisterInstanceEventArgs(Type registeredType, object instance, string name, LifetimeManager lifetimeManager)
        {
            RegisteredType = registeredType;
            Instance = instance;
            Name = name;
            LifetimeManager = lifetimeManager;
        }

        public Type RegisteredType { get; private set; }
        public object Instance { get; private set; }
        public string Name { get; private set; }
        public LifetimeManager LifetimeManager { get; private set; }
    }

    /// <summary>What an extension sees of the container it extends.</summary>
    public class ExtensionContext
    {
        private readonly List<object> _buildPlanStrategies = new List<object>();

        public ExtensionContext(IUnityContainer container)
        {
            Container = container;
        }

        public IUnityContainer Container { get; private set; }

        /// <summary>The custom build plan strategies of the container.</summary>
        public IList<object> BuildPlanStrategies
        {
            get { return _buildPlanStrategies; }
        }

        public event EventHandler<RegisterInstanceEventArgs> RegisteringInstance;

        /// <summary>Tells the extensions that an instance is being registered.</summary>
        public void OnRegisteringInstance(RegisterInstanceEventArgs e)
        {
            EventHandler<RegisterInstanceEventArgs> handler = RegisteringInstance;
            if (handler != null)
            {
                handler(Container, e);
            }
        }
    }

    public abstract class UnityContainerExtension
    {
        protected ExtensionContext Context { get; private set; }

        public IUnityContainer Container
        {
            get { return Context == null ? null : Context.Container; }
        }

        public void InitializeExtension(ExtensionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            Context = context;
            Initialize();
        }

        protected abstract void Initialize();
    }

    /// <summary>The container's default behaviour; Unity 5 supplies it, so there is nothing to add.</summary>
    public class UnityDefaultBehaviorExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
        }
    }

    /// <summary>
    /// A lifetime manager that lets one thread at a time in: GetValue takes the lock (and keeps it
    /// when there is no value yet, until SetValue stores one), SetValue releases it.
    /// </summary>
    public abstract class SynchronizedLifetimeManager : LifetimeManager
    {
        private readonly object _lock = new object();

        public object GetValue()
        {
            Monitor.Enter(_lock);
            object value = SynchronizedGetValue();
            if (value != null)
            {
                Monitor.Exit(_lock);
            }
            return value;
        }

        public void SetValue(object newValue)
        {
            SynchronizedSetValue(newValue);
            TryExit();
        }

        private void TryExit()
        {
            if (Monitor.IsEntered(_lock))
            {
                Monitor.Exit(_lock);
            }
        }

        protected abstract object SynchronizedGetValue();

        protected abstract void SynchronizedSetValue(object newValue);
    }
}

namespace Microsoft.Practices.ObjectBuilder2
{
    public static class EnumerableExtensions
    {
        public static void ForEach<TItem>(this IEnumerable<TItem> sequence, Action<TItem> action)
        {
            foreach (TItem item in sequence)
            {
                action(item);
            }
        }
    }
}
