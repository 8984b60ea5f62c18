using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;

namespace CalneVio.Common
{
    /// <summary>
    /// Base of the feature modules: keeps the region manager and container the module catalog
    /// hands in; initializing the module initializes the application.
    /// </summary>
    public abstract class ApplicationBase : IApplication
    {
        protected ApplicationBase(IRegionManager regionManager, IUnityContainer unityContainer)
        {
            RegionManager = regionManager;
            UnityContainer = unityContainer;
        }

        public IRegionManager RegionManager { get; private set; }

        public IUnityContainer UnityContainer { get; private set; }

        public void Initialize()
        {
            InitializeApplication();
        }

        public virtual void InitializeApplication()
        {
        }
    }
}
