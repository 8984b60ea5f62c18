using System;

namespace Torrora.Common.Utilities.Attributes
{
    /// <summary>Marks code that coverage measurement leaves out.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class CoverageExcludeAttribute : Attribute
    {
    }

    /// <summary>Marks a member that never lets an exception escape.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class NoThrowAttribute : Attribute
    {
    }

    /// <summary>Marks a type whose instances never change after construction.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class ImmutableAttribute : Attribute
    {
    }

    /// <summary>Marks a type or member that may be used from several threads at once.</summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ThreadSafeAttribute : Attribute
    {
        /// <summary>The lock the member takes, as the media device part (Torrora.Media.Device) names it.</summary>
        public string SynchronizedBy { get; set; }
    }
}
