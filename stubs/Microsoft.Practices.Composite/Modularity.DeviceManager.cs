// Stand-in for Composite WPF v2's module dependency attribute (Microsoft.Practices.Composite.Modularity), written
// from the calls of the device manager and policy manager modules (CalneVio.Services.DeviceManager, CalneVio.Services.PolicyManager).
using System;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>Names a module that the catalog loads before the module class it marks.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}
