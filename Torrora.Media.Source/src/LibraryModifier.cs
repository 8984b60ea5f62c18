namespace Torrora.Media.Source {
	/// <summary>
	/// Base class for inspecting items. Modifiers run on items that have no earlier counterpart.
	/// Copiers carry state from an old item to its rebuilt counterpart.
	/// </summary>
	public abstract class LibraryModifier : ILibraryModifier {
		#region Modifier and copier delegates

		/// <summary>
		/// A delegate for inspecting MediaItem objects when they are new to the FSDS, or for
		/// inspecting MediaItem object that are not known to the FSDS.
		/// </summary>
		protected delegate bool Modifier(IMediaItem item, IMediaItemProvider provider);

		/// <summary>
		/// Copies properties from a source to a destination.
		/// </summary>
		protected delegate void PropertyCopier(IMediaItem source, IMediaItem destination, IMediaItemProvider provider);

		#endregion

		#region Members, properties, and constructor

		/// <summary>
		/// The list of Modifiers.
		/// </summary>
		protected readonly System.Collections.Generic.IList<Modifier> _modifiers;

		/// <summary>
		/// The list of PropertyCopiers.
		/// </summary>
		protected System.Collections.Generic.IList<PropertyCopier> _copiers;

		/// <summary>
		/// The status copier is always registered first, so subclass copiers run after it.
		/// </summary>
		protected LibraryModifier() {
			_modifiers = new System.Collections.Generic.List<Modifier>();
			_copiers = new System.Collections.Generic.List<PropertyCopier>
			{
				MediaItemStatusCopier
			};
		}

		#endregion

		/// <inheritdoc/>
		public bool PerformFirstInspection(IMediaItemProvider provider, CalneVio.Services.Tasks.ICancelable task) {
			var somethingChanged = false;

			// Cancellation is checked before each item. A cancelled run returns false even if some
			// items were already changed.
			foreach(var nextMediaItem in provider.GetLeafMediaItems()) {
				if(task != null && task.IsCancelRequested) {
					return false;
				}

				if(PerformFirstInspection(nextMediaItem, provider)) {
					somethingChanged = true;
				}
			}

			return somethingChanged;
		}

		private bool PerformFirstInspection(IMediaItem item, IMediaItemProvider provider) {
			var somethingChanged = false;

			// Every modifier runs on every item. The result is true if any of them reported a
			// change.
			foreach(var next in _modifiers) {
				if(next(item, provider)) {
					somethingChanged = true;
				}
			}

			return somethingChanged;
		}

		/// <inheritdoc/>
		public bool ApplyInspections(IMediaItemProvider oldProvider, IMediaItemProvider newProvider) {
			var somethingChanged = false;

			// Items are matched by id. A matched item copies its state from the old item and never
			// counts as a change. Only items with no match get a first inspection.
			foreach(var newMediaItem in newProvider.GetLeafMediaItems()) {
				var oldMediaItem = oldProvider[newMediaItem.Id];

				if(oldMediaItem != null) {
					CopyInspections(oldMediaItem, newMediaItem, newProvider);
				} else {
					if(PerformFirstInspection(newMediaItem, newProvider)) {
						somethingChanged = true;
					}
				}
			}

			return somethingChanged;
		}

		private void CopyInspections(IMediaItem source, IMediaItem destination, IMediaItemProvider library) {
			foreach(var nextCopier in _copiers) {
				nextCopier(source, destination, library);
			}
		}

		#region PropertyCopier Delegate Methods

		/// <summary>
		/// Does nothing unless both items implement IMediaItemStatus.
		/// </summary>
		private void MediaItemStatusCopier(IMediaItem sourceMediaItem, IMediaItem destinationMediaItem, IMediaItemProvider itemProvider) {
			var source = sourceMediaItem as IMediaItemStatus;
			var destination = destinationMediaItem as IMediaItemStatus;

			if(source == null || destination == null) {
				return;
			}

			// The old status values are copied first. The check below then overrides the existence
			// and destination values.
			Torrora.Common.Utilities.ObjectUpdater.UpdatePublicProperties<IMediaItemStatus>(typeof(IMediaItemStatus), destination, source);

			// If the source item says it was MISSING previously
			// and the new item does not have an Internet path (e.g., a CD or USB device just got connected)
			// then just set the destination (new) item to UNKNOWN
			// Otherwise, UI label stays as "Unavailable"
			if(source.LastKnownExistenceStatus == MediaItemStatusExistence.Missing && destinationMediaItem.Location.FullPath.PathType != Torrora.Common.Filesystem.PathType.Internet) {
				destination.LastKnownExistenceStatus = MediaItemStatusExistence.Unknown;
				destination.LastKnownDestinationStatus = MediaItemStatusDestination.Unknown;
			}
		}
		#endregion
	}
}
