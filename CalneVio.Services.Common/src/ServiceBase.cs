/*
 * Abstract base for services that keeps the container passed to its constructor and leaves module
 * initialization to subclasses.
 */
namespace CalneVio.Services.Common
{
    using Microsoft.Practices.Unity;

    public abstract class ServiceBase : IService
    {
        protected ServiceBase(IUnityContainer unityContainer)
        {
            UnityContainer = unityContainer;
        }

        /// <summary>
        /// Only the constructor assigns this, and it stores the value without a null check.
        /// </summary>
        public IUnityContainer UnityContainer { get; private set; }

        public abstract void Initialize();
    }
}
