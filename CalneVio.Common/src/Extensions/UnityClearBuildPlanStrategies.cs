using Microsoft.Practices.Unity;

namespace CalneVio.Common.Extensions
{
    public class UnityClearBuildPlanStrategies : UnityContainerExtension
    {
        /// <summary>
        /// Runs when the extension is added, so only strategies present by then are removed.
        /// </summary>
        protected override void Initialize()
        {
            // This will clear all custom build plan strategies.
            Context.BuildPlanStrategies.Clear();
        }
    }
}
