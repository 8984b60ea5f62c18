/*
 * Resets an item's five last-known status fields to defaults, then maps a single MediaItemStatus
 * value onto the one field it affects.
 */
namespace Torrora.Media
{
    public static class MediaItemStatusExtensions
    {
        public static void InitializeStatus(this IMediaItemStatus item, MediaItemStatus status)
        {
            // Every field is reset first, so a status left over from an earlier call never
            // survives.
            item.LastKnownSourceStatus = MediaItemStatusSource.Supported;
            item.LastKnownExistenceStatus = MediaItemStatusExistence.Found;
            item.LastKnownDestinationStatus = MediaItemStatusDestination.Unknown;
            item.LastKnownTransformStatus = MediaItemStatusTransform.Unknown;
            item.UnsupportedTransformReason = null;
            // Statuses not listed leave the defaults: supported source, file found, unknown
            // destination and transform. Example: DRM only changes the destination to
            // UnsupportedProtected.
            switch (status)
            {
                case MediaItemStatus.FILENOTFOUND:
                    // Both not-found statuses are recorded on the existence status.
                    item.LastKnownExistenceStatus = MediaItemStatusExistence.FileNotFound;
                    break;

                case MediaItemStatus.UNCFILENOTFOUND:
                    item.LastKnownExistenceStatus = MediaItemStatusExistence.UncFileNotFound;
                    break;

                case MediaItemStatus.APPLE_LOSSLESS_AUDIO_FILE:
                    item.LastKnownDestinationStatus = MediaItemStatusDestination.UnsupportedAppleLossless;
                    break;

                case MediaItemStatus.DRM:
                    item.LastKnownDestinationStatus = MediaItemStatusDestination.UnsupportedProtected;
                    break;
            }
        }
    }
}
