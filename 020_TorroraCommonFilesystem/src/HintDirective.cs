namespace Torrora.Common.Filesystem
{
    using System;

    /// <summary>
    /// Flags enum; further hints must use distinct powers of two.
    /// </summary>
    [Flags]
    public enum HintDirective
    {
        SupportingFile = 1 << 0
    }
}
