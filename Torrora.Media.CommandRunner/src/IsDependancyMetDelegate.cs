// ReSharper disable once CheckNamespace
namespace Torrora.Media.CommandRunner
{
    /// <summary>
    /// Returns true when the dependency it checks is met.
    /// </summary>
    public delegate bool IsDependancyMetDelegate();
}
