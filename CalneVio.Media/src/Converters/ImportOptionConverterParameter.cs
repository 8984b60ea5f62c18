using System;
using System.Windows;
using System.Windows.Controls;
using Torrora.Common.Utilities;
using CalneVio.Common.Diagnostics;
using CalneVio.Media.Controllers.FileSystem;

namespace CalneVio.Media.Converters
{
    /// <summary>
    /// Constant relating each ImportOptionConverter.Convert
    /// parameter to the 0-based index in the targetType array.
    /// </summary>
    public enum ImportOptionConverterParameter
    {
        /// <summary>
        /// The order of the members is the index order, so reordering them breaks the converter's
        /// lookups.
        /// </summary>
        Description,
        AutomationId
    }
}
