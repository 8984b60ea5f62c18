/*
 * Converts album ids to and from art file names. A name is the uppercase hex of the id's absolute
 * value, with a leading "-" for negatives: -26 becomes "-1A", and "-1A" parses back to -26.
 */
using System.Globalization;
using Torrora.Media.Common;
using Torrora.Media.Music;

namespace Torrora.Media.Sync.MobileAlbumArt
{
    public static class AlbumIdConversion
    {
        public static IntegerAlbumId FromString(string albumIdString)
        {
            if (string.IsNullOrEmpty(albumIdString))
            {
                return null;
            }

            long storageCoefficient = 1;
            // The sign is handled by hand because hex parsing does not accept a leading minus. A
            // lone "-" leaves an empty string that fails to parse and yields null.
            if (albumIdString.StartsWith("-"))
            {
                albumIdString = albumIdString.Substring(1);
                storageCoefficient = -1;
            }

            long id;
            if (long.TryParse(albumIdString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id))
            {
                return new IntegerAlbumId(storageCoefficient * id);
            }

            return null;
        }

        public static string ToFileNameString(this IntegerAlbumId albumId)
        {
            var albumIdVal = albumId.Id;
            var storageCoefficientString = "";
            if (albumId.Id < 0)
            {
                albumIdVal *= -1;
                storageCoefficientString = "-";
            }

            // No zero padding, so 255 gives "FF".
            return storageCoefficientString + albumIdVal.ToString("X");
        }
    }
}
