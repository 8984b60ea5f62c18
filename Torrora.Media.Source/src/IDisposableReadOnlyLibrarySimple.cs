using System;
using Torrora.Media.Music;

namespace Torrora.Media.Source
{
    /// <summary>
    /// A read-only library builder that holds a resource (the helper process's channel) until it is disposed.
    /// </summary>
    public interface IDisposableReadOnlyLibrarySimple : IReadOnlyLibrarySimple, IDisposable
    {
    }
}
