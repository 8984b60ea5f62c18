/*
 * Drives the tag indicator of one media item's sync relationship view model, and of any extra view
 * models that mirror it. The indicator flags are computed from the relationship wrapper's tag and
 * blacklist state. For device source nodes they are recomputed whenever the relationship's sync
 * mask changes. Update swaps in a new item and relationship, and removal is delegated to a
 * callback supplied by the creator.
 */
using System;
using System.Collections.Generic;
using CalneVio.Media.ViewModel;
using Torrora.Media;
using Torrora.Media.Sync.SyncEngine;
using Torrora.Media.Sync.SyncNodes;


namespace CalneVio.Media.Controllers
{

	internal class SyncRelationshipController : ControllerBase
	{
		#region vars
		private readonly SyncRelationshipViewModel _viewModel;
		private readonly Action<IMediaRef, bool> _removeRelationship;
		private IMediaRef _mediaItemId;
		private SyncRelationshipWrapper _syncRelationship;
		private readonly INode _sourceNode;
		private readonly bool _isDeviceSource;
		private readonly MediaSource _mediaSource;
		#endregion

		#region event delegates
		public EventHandler RelationshipDeleted;
		#endregion

		internal SyncRelationshipController(SyncRelationshipViewModel viewModel, IMediaRef mediaItemId,
			Action<IMediaRef, bool> removeRelationship, SyncRelationshipWrapper syncRelationship,
			INode sourceNode, MediaSource mediaSource)
			: base(viewModel)
		{
			// Created before SetViewModelProperties, which loops over it.
			AdditionalSyncRelationshipVMs = new List<SyncRelationshipViewModel>();
			_viewModel = viewModel;
			_mediaItemId = mediaItemId;
			_removeRelationship = removeRelationship;
			_syncRelationship = syncRelationship;
			_sourceNode = sourceNode;
			// Checked once; both subscribe and unsubscribe use it, so they stay paired across
			// Update and Dispose.
			_isDeviceSource = _sourceNode is DeviceNode;
			_mediaSource = mediaSource;
			SetViewModelProperties();
			SubscribeToEvents();
		}
		internal IList<SyncRelationshipViewModel> AdditionalSyncRelationshipVMs { get; private set; }

		internal void RemoveSynRelationship()
		{
			// The callback receives the item id and the inverse of IsUserBlacklisted, and what
			// that flag means is up to the callback.
			_removeRelationship(_mediaItemId, !_syncRelationship.IsUserBlacklisted);
		}

		internal void Update(IMediaItem mediaItem, SyncRelationshipWrapper syncRelationship)
		{
			_mediaItemId = mediaItem.Id;
			// Unsubscribing must come before _syncRelationship is replaced, or the handler would
			// be removed from the new relationship instead of the old one.
			UnSubscribeFromEvents();
			_syncRelationship = syncRelationship;
			SetViewModelProperties();
			SubscribeToEvents();
		}

		private void SetViewModelProperties()
		{
			// Tagged and not blacklisted gives enabled and visible. Tagged and blacklisted gives
			// both false, since visibility requires enabled.
			_viewModel.IsTagIndicatorEnabled = _syncRelationship.IsTagged && !_syncRelationship.IsBlacklisted;
			_viewModel.IsTagIndicatorVisible = _viewModel.IsTagIndicatorEnabled && _syncRelationship.IsTagged &&
													(!_syncRelationship.IsBlacklisted || _syncRelationship.IsUserBlacklisted);
			// Extra view models only copy the values; one added later gets them on the next
			// recompute.
			foreach (var vm in AdditionalSyncRelationshipVMs)
			{
				vm.IsTagIndicatorEnabled = _viewModel.IsTagIndicatorEnabled;
				vm.IsTagIndicatorVisible = _viewModel.IsTagIndicatorVisible;
			}
		}

		#region event handlers
		private void OnSyncMaskChanged(object sender, EventArgs e)
		{
			SetViewModelProperties();
		}
		#endregion

		#region subscribe / unsubscribe
		private void SubscribeToEvents()
		{
			if (_isDeviceSource)
			{
				_syncRelationship.SyncRelationship.SyncMaskChanged += OnSyncMaskChanged;
			}
		}

		private void UnSubscribeFromEvents()
		{
			if (_isDeviceSource)
			{
				_syncRelationship.SyncRelationship.SyncMaskChanged -= OnSyncMaskChanged;
			}
		}
		#endregion


		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				UnSubscribeFromEvents();
				// Empties the list without disposing the view models in it.
				AdditionalSyncRelationshipVMs.Clear();
			}
			base.Dispose(isDisposing);
		}

	}
}
