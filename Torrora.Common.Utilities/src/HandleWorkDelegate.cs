using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Use this method type when catching work from an async thread in the calling thread.
    /// </summary>
    public delegate void HandleWorkDelegate<T>(T Work);
}
