/*
 * Bit values for which media sources are shown. Each single source owns one bit, and the composite
 * members OR those bits together, so a mask can be tested per source with a bitwise AND.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torrora.Media;


namespace CalneVio.Media.Converters
{
    /// <summary>
    ///  Converter of Visible Media soucres property from MediaSourceManager class . 
    /// </summary>
    public enum VisibleMediaSource
    {
        None = 0x00,
        Itunes = 0x01,
        Wmp = 0x02,
        MusicDesktop = Itunes | Wmp,
        PicturesDesktop = 0x04,
        PicturesDevice = 0x08,
        VideosDesktop = 0x10,
        VideosDevice = 0x20,
        Pictures = PicturesDesktop|PicturesDevice,
        FsdsDesktop = PicturesDesktop | VideosDesktop,
        FsdsDevice = PicturesDevice | VideosDevice,
        Videos = VideosDesktop|VideosDevice,
        /// <summary>
        /// Worked out, All is 0x01 | 0x02 | 0x14 | 0x28 = 0x3F, which is every single-source bit
        /// set.
        /// </summary>
        All = Itunes | Wmp | FsdsDesktop | FsdsDevice
    }       
}
