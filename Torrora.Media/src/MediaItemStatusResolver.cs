/*
 * Folds an item's last-known statuses into one MediaItemStatus by checking them in a fixed order:
 * source support, then file existence, then the transform policy, which picks either the transform
 * status or the device destination status. Each stage returns as soon as it meets a failing case,
 * so an Unsupported source wins over every later field. The public overloads read the fields from
 * IMediaItemStatus and pass plain values to private overloads, one per stage. Any enum value not
 * listed at a stage throws ArgumentOutOfRangeException naming that parameter.
 */
using System;

namespace Torrora.Media
{
	public class MediaItemStatusResolver
	{
		/// <summary>
		/// Resolves with the item's own transform policy.
		/// </summary>
		public static MediaItemStatus Resolve(IMediaItemStatus item)
		{
			return Resolve(item, item.TransformPolicy);
		}

		/// <summary>
		/// Uses the given policy in place of item.TransformPolicy; the other five values still come
		/// from the item.
		/// </summary>
		public static MediaItemStatus Resolve(IMediaItemStatus item, MediaItemStatusTransformPolicy transformPolicy)
		{
			return Resolve(item.LastKnownSourceStatus, item.LastKnownExistenceStatus,
						   item.LastKnownTransformStatus, item.LastKnownDestinationStatus,
						   item.UnsupportedTransformReason, transformPolicy);
		}

		private static MediaItemStatus Resolve(MediaItemStatusSource itemSourceStatus, MediaItemStatusExistence itemExistenceStatus,
											   MediaItemStatusTransform itemTransformStatus, MediaItemStatusDestination itemDestinationStatus,
											   string unsupportedTransformReason, MediaItemStatusTransformPolicy transformPolicy)
		{
			switch (itemSourceStatus)
			{
				case MediaItemStatusSource.Supported:
					return Resolve(itemExistenceStatus, itemTransformStatus, itemDestinationStatus, unsupportedTransformReason, transformPolicy);
				case MediaItemStatusSource.Unsupported:
					return MediaItemStatus.UNSUPPORTED;
				default:
					throw new ArgumentOutOfRangeException("itemSourceStatus");
			}
		}

		private static MediaItemStatus Resolve(MediaItemStatusExistence itemExistenceStatus,
											   MediaItemStatusTransform itemTransformStatus, MediaItemStatusDestination itemDestinationStatus,
											   string unsupportedTransformReason, MediaItemStatusTransformPolicy transformPolicy)
		{
			switch (itemExistenceStatus)
			{
				// Unknown existence is treated like Found, so an item whose file was never checked
				// still resolves through its transform or destination status.
				case MediaItemStatusExistence.Unknown:
				case MediaItemStatusExistence.Found:
					return Resolve(itemTransformStatus, itemDestinationStatus, unsupportedTransformReason, transformPolicy);
				case MediaItemStatusExistence.FileNotFound:
					return MediaItemStatus.FILENOTFOUND;
				case MediaItemStatusExistence.UncFileNotFound:
					return MediaItemStatus.UNCFILENOTFOUND;
				case MediaItemStatusExistence.InCloud:
					return MediaItemStatus.INCLOUD;
				default:
					throw new ArgumentOutOfRangeException("itemExistenceStatus");
			}
		}

		private static MediaItemStatus Resolve(MediaItemStatusTransform itemTransformStatus,
											   MediaItemStatusDestination itemDestinationStatus, string unsupportedTransformReason,
											   MediaItemStatusTransformPolicy transformPolicy)
		{
			// Under OverrideDevice only the transform status and reason count and the destination
			// status is ignored; under DeferToDevice it is the other way round.
			switch (transformPolicy)
			{
				case MediaItemStatusTransformPolicy.OverrideDevice:
					switch (itemTransformStatus)
					{
						case MediaItemStatusTransform.Unknown:
							return MediaItemStatus.UNKNOWN;
						case MediaItemStatusTransform.Supported:
							return MediaItemStatus.SUPPORTED;
						case MediaItemStatusTransform.Unsupported:
							// The reason is matched as exact, case-sensitive text: "DrmVideo"
							// gives DRM, while "drmvideo" or null goes to the default case and
							// gives UNSUPPORTED.
							switch (unsupportedTransformReason)
							{
								case "DrmVideo":
									return MediaItemStatus.DRM;
								case "HasAC3Audio":
									return MediaItemStatus.AC3;
								default:
									return MediaItemStatus.UNSUPPORTED;
							}
						default:
							throw new ArgumentOutOfRangeException("itemTransformStatus");
					}
				case MediaItemStatusTransformPolicy.DeferToDevice:
					return Resolve(itemDestinationStatus);
				default:
					throw new ArgumentOutOfRangeException("transformPolicy");
			}
		}

		/// <summary>
		/// Example: a Supported source, a Found file, the DeferToDevice policy and an
		/// UnsupportedEncoding destination end here as UNSUPPORTED_BY_DEVICE, as
		/// UnsupportedExtension would.
		/// </summary>
		private static MediaItemStatus Resolve(MediaItemStatusDestination itemDestinationStatus)
		{
			switch (itemDestinationStatus)
			{
				case MediaItemStatusDestination.Unknown:
					return MediaItemStatus.UNKNOWN;
				case MediaItemStatusDestination.Supported:
					return MediaItemStatus.SUPPORTED;
				case MediaItemStatusDestination.UnsupportedExtension:
				case MediaItemStatusDestination.UnsupportedEncoding:
					return MediaItemStatus.UNSUPPORTED_BY_DEVICE;
				case MediaItemStatusDestination.UnsupportedProtected:
					return MediaItemStatus.DRM;
				case MediaItemStatusDestination.UnsupportedAppleLossless:
					return MediaItemStatus.APPLE_LOSSLESS_AUDIO_FILE;
				case MediaItemStatusDestination.UnsupportedOther:
					return MediaItemStatus.OTHER;
				case MediaItemStatusDestination.MaximumFileSizeExceeded:
					return MediaItemStatus.MAXIMUM_FILESIZE_EXCEEDED;
				case MediaItemStatusDestination.MaximumPathLengthExceeded:
					return MediaItemStatus.MAXIMUM_DEVICE_PATH_LENGTH_EXCEEDED;
				default:
					throw new ArgumentOutOfRangeException("itemDestinationStatus");
			}
		}
	}
}
