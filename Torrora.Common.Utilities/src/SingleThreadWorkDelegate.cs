using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities
{
    /// <summary>
    /// This method can be used when invoking work from the UI thread.
    /// </summary>
    public delegate object SingleThreadWorkDelegate(object param);
}
