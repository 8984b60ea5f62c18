/*
 * Picks computer or device wording for item counts; Default is an alias of Computer and shares its
 * underlying value 0.
 */
using System.Windows;
using System.Windows.Controls;
using Torrora.Common.Utilities;
using CalneVio.Common.Diagnostics;
using CalneVio.Media.Controllers.FileSystem;
using CalneVio.Media.Controls;

namespace CalneVio.Media.Converters
{
    public enum MediaItemCountFormatStyle { Computer, Device, Default = Computer }  
}
