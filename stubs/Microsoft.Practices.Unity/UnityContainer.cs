// Stand-in for the Unity 1.2 container API (Microsoft.Practices.Unity): only the names the code calls.
// The container work is done by NuGet's Unity 5 (namespace Unity).
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Unity 1.2's LifetimeManager has public abstract GetValue, SetValue and RemoveValue methods;
    /// this stub has none of them and only maps its two built-in managers onto Unity 5's own.
    /// </summary>
    public abstract class LifetimeManager
    {
        internal abstract global::Unity.Lifetime.ITypeLifetimeManager CreateTypeLifetime();
        internal abstract global::Unity.Lifetime.IInstanceLifetimeManager CreateInstanceLifetime();
    }

    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.ITypeLifetimeManager CreateTypeLifetime() { return new global::Unity.Lifetime.ContainerControlledLifetimeManager(); }
        internal override global::Unity.Lifetime.IInstanceLifetimeManager CreateInstanceLifetime() { return new global::Unity.Lifetime.ContainerControlledLifetimeManager(); }
    }

    public class ExternallyControlledLifetimeManager : LifetimeManager
    {
        internal override global::Unity.Lifetime.ITypeLifetimeManager CreateTypeLifetime() { return new global::Unity.Lifetime.ExternallyControlledLifetimeManager(); }
        internal override global::Unity.Lifetime.IInstanceLifetimeManager CreateInstanceLifetime() { return new global::Unity.Lifetime.ExternallyControlledLifetimeManager(); }
    }

    /// <summary>
    /// This exception carries only Unity 5's message and the inner exception, unlike Unity 1.2's
    /// ResolutionFailedException, which also gives the requested type and name.
    /// </summary>
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public interface IUnityContainer : IDisposable
    {
        IUnityContainer Parent { get; }
        IUnityContainer RegisterType<TFrom, TTo>() where TTo : TFrom;
        IUnityContainer RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom;
        IUnityContainer RegisterType<TFrom, TTo>(string name) where TTo : TFrom;
        IUnityContainer RegisterType<T>(LifetimeManager lifetimeManager);
        IUnityContainer RegisterType(Type from, Type to);
        IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager);
        IUnityContainer RegisterInstance<TInterface>(TInterface instance);
        IUnityContainer RegisterInstance<TInterface>(string name, TInterface instance);
        IUnityContainer RegisterInstance<TInterface>(TInterface instance, LifetimeManager lifetimeManager);
        IUnityContainer RegisterInstance(Type t, object instance);
        IUnityContainer RegisterInstance(Type t, object instance, LifetimeManager lifetimeManager);
        T Resolve<T>();
        T Resolve<T>(string name);
        object Resolve(Type t);
        object Resolve(Type t, string name);
        IEnumerable<T> ResolveAll<T>();
        T BuildUp<T>(T existing);
        IUnityContainer CreateChildContainer();
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _inner;

        public UnityContainer() : this(new global::Unity.UnityContainer(), null) { }

        private UnityContainer(global::Unity.IUnityContainer inner, IUnityContainer parent)
        {
            _inner = inner;
            Parent = parent;
            // Code that asks the container for itself gets this API's container.
            global::Unity.UnityContainerExtensions.RegisterInstance<IUnityContainer>(_inner, this, new global::Unity.Lifetime.ExternallyControlledLifetimeManager());
        }

        public IUnityContainer Parent { get; private set; }

        public IUnityContainer RegisterType<TFrom, TTo>() where TTo : TFrom { return RegisterType(typeof(TFrom), typeof(TTo)); }
        public IUnityContainer RegisterType<TFrom, TTo>(LifetimeManager lifetimeManager) where TTo : TFrom { return RegisterType(typeof(TFrom), typeof(TTo), lifetimeManager); }
        public IUnityContainer RegisterType<TFrom, TTo>(string name) where TTo : TFrom { _inner.RegisterType(typeof(TFrom), typeof(TTo), name, null); return this; }
        public IUnityContainer RegisterType<T>(LifetimeManager lifetimeManager) { return RegisterType(typeof(T), typeof(T), lifetimeManager); }
        public IUnityContainer RegisterType(Type from, Type to) { return RegisterType(from, to, null); }

        public IUnityContainer RegisterType(Type from, Type to, LifetimeManager lifetimeManager)
        {
            _inner.RegisterType(from, to, null, lifetimeManager == null ? null : lifetimeManager.CreateTypeLifetime());
            return this;
        }

        public IUnityContainer RegisterInstance<TInterface>(TInterface instance) { return RegisterInstance(typeof(TInterface), null, instance, null); }
        public IUnityContainer RegisterInstance<TInterface>(string name, TInterface instance) { return RegisterInstance(typeof(TInterface), name, instance, null); }
        public IUnityContainer RegisterInstance<TInterface>(TInterface instance, LifetimeManager lifetimeManager) { return RegisterInstance(typeof(TInterface), null, instance, lifetimeManager); }
        public IUnityContainer RegisterInstance(Type t, object instance) { return RegisterInstance(t, null, instance, null); }
        public IUnityContainer RegisterInstance(Type t, object instance, LifetimeManager lifetimeManager) { return RegisterInstance(t, null, instance, lifetimeManager); }

        private IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetimeManager)
        {
            _inner.RegisterInstance(t, name, instance, lifetimeManager == null ? new global::Unity.Lifetime.ContainerControlledLifetimeManager() : lifetimeManager.CreateInstanceLifetime());
            return this;
        }

        public T Resolve<T>() { return (T)Resolve(typeof(T), null); }
        public T Resolve<T>(string name) { return (T)Resolve(typeof(T), name); }
        public object Resolve(Type t) { return Resolve(t, null); }

        public object Resolve(Type t, string name)
        {
            try
            {
                return _inner.Resolve(t, name);
            }
            catch (global::Unity.ResolutionFailedException ex)
            {
                throw new ResolutionFailedException(ex.Message, ex);
            }
        }

        public IEnumerable<T> ResolveAll<T>()
        {
            foreach (object o in global::Unity.UnityContainerExtensions.ResolveAll(_inner, typeof(T)))
            {
                yield return (T)o;
            }
        }

        public T BuildUp<T>(T existing) { return (T)_inner.BuildUp(typeof(T), existing, null); }

        public IUnityContainer CreateChildContainer() { return new UnityContainer(_inner.CreateChildContainer(), this); }

        public void Dispose() { _inner.Dispose(); }
    }
}
