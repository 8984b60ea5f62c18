using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity;

namespace CalneVio.Common.Extensions
{
    /// <summary>
    /// Before an instance is registered, a synchronized lifetime manager's GetValue is called
    /// first.
    /// </summary>
    public class UnitySafeBehaviorExtension : UnityDefaultBehaviorExtension
    {
        protected override void Initialize()
        {
            Context.RegisteringInstance += PreRegisteringInstance;
            base.Initialize();
        }

        private void PreRegisteringInstance(
            object sender, RegisterInstanceEventArgs e ) {
            var sync = e.LifetimeManager as SynchronizedLifetimeManager;
            if (sync != null) {
                // A SynchronizedLifetimeManager will guarantee that only one thread at a time will
                // enter its GetValue and SetValue calls.
                sync.GetValue();
            }
        }
    }
}
