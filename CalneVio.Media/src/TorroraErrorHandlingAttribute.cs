using System;

namespace CalneVio.Media
{
    /// <summary>
    /// Marks a view model accessor whose errors are to be logged rather than thrown into the binding engine.
    /// The weaving step that acted on it is not part of this build, so the mark is descriptive only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    internal sealed class TorroraErrorHandlingAttribute : Attribute
    {
    }
}
