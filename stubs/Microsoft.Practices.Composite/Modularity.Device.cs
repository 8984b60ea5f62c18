// Stand-in for Composite WPF v2's module attribute (Microsoft.Practices.Composite.Modularity), written from
// the calls of the device module (DesktopServicesDevice DeviceModule).
using System;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>Names a module class for the module catalog.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }

        public bool OnDemand { get; set; }
    }
}
