using System;

namespace CalneVio.Services.Device.BackupRestore
{
    // ISubCategory provide details about sub-category, data or files 
    // within a category
    public interface ISubCategory
    {
        /// <summary>
        /// Each property describes one sub-category within a category, with Count items totalling
        /// Size.
        /// </summary>
        string PackageId { get; }
        string Name { get; }
        string Version { get; }
        string Type { get; }
        string Detail { get; }
        uint Count { get; }
        ulong Size { get; }
    }
}
