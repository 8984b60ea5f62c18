namespace Torrora.Common.Filesystem
{
    using System;

    /// <summary>
    /// Flags enum; further hints must use distinct powers of two.
    /// </summary>
    [Flags]
    public enum HintDirective
    {
        SupportingFile = 1 << 0,
        // Name the media transport (Torrora.Media.Transport) uses: the file is read from start to end.
        SequentialScan = 1 << 1
    }
}
