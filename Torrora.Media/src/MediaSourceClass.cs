/*
 * Groups the four device media sources and tests membership through a hash set built from that
 * same array.
 */
using System;
using System.Collections.Generic;

namespace Torrora.Media
{
    public static class MediaSourceClass
    {
        public static readonly MediaSource[] Device = new[] { MediaSource.MusicDevice, MediaSource.PicturesDevice, MediaSource.VideosDevice, MediaSource.DocsDevice };
        private static readonly HashSet<MediaSource> DeviceSources = new HashSet<MediaSource>(Device);

        /// <summary>
        /// MusicDevice, PicturesDevice, VideosDevice and DocsDevice return true; every other source
        /// returns false.
        /// </summary>
        public static bool IsDeviceSource(MediaSource source)
        {
            return DeviceSources.Contains(source);
        }
    }
}
