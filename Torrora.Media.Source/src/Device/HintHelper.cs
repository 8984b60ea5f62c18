/*
 * Maps a MetadataSource value to its UnifiedVolumeType through an extension method, so a caller
 * can write source.Convert().
 */
using System;
using Torrora.Common.Filesystem;
using CalneVio.Services.Device.HttpControlChannel;

namespace Torrora.Media.Source.Device
{
    internal static class HintHelper
    {
        /// <summary>
        /// Convert MetadataSource to UnifiedVolumeType.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <returns>
        /// The convert.
        /// </returns>
        public static UnifiedVolumeType Convert(this MetadataSource source)
        {
            switch (source)
            {
                case MetadataSource.Firmware:
                    return UnifiedVolumeType.GallaVia;
                case MetadataSource.Windows:
                    return UnifiedVolumeType.WindowsMedia;
                // Any other value, including an integer cast to the enum that names no member,
                // throws ArgumentOutOfRangeException naming the source parameter instead of
                // falling back to a default type.
                default:
                    throw new ArgumentOutOfRangeException("source");
            }
        }
    }
}
