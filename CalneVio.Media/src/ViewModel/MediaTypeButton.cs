/*
 * Four media categories used as button identifiers. With no explicit values they count from 0 in
 * declaration order, so reordering changes their underlying integers.
 */
using System.Windows;
using CalneVio.Common;
using CalneVio.Media.CommonUtilities.Constants;
using CalneVio.Media.Music;
using CalneVio.Media.Photos;
using CalneVio.Media.Util;
using CalneVio.Media.Videos;
using CalneVio.Media.ViewModel.Docs;
using Torrora.Media;
using System.Windows.Controls;
using CalneVio.Media.CommonUtilities.CultureInvariant; 
using System.Windows.Media.Animation;

namespace CalneVio.Media.ViewModel
{
    public enum MediaTypeButton
    {
        Music,
        Photos,
        Videos,
        Docs
    }
}
