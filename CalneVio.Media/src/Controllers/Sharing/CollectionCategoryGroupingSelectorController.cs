/*
 * Keeps the sharing gallery's selected collection category grouping in step with the desktop's
 * active music source. The subscription is made only when the grouping selected at construction
 * has a base source of AllMusic. On each change the first grouping whose MediaSource equals the
 * new source becomes selected. Dispose removes the handler.
 */
using System;
using System.Linq;
using CalneVio.Media.ViewModel.Sharing;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;


namespace CalneVio.Media.Controllers.Sharing
{
	/// <summary>
	/// Controller for the collection category grouping selector (in the sharing gallery)
	/// </summary>
	internal class CollectionCategoryGroupingSelectorController : ControllerBase
	{
		private CollectionCategoryGroupingSelectorViewModel SelectorViewModel { get; set; }

		internal CollectionCategoryGroupingSelectorController(
			CollectionCategoryGroupingSelectorViewModel viewModel)
			: base(viewModel)
		{
			SelectorViewModel = viewModel;
			SubscribeToEvents();
		}

		private void OnActiveMusicSourceChanged(object sender, MusicSourceChangedEventArgs e)
		{
			// First throws InvalidOperationException when no grouping matches the new source.
			var newValue = SelectorViewModel.CollectionCategoryGroupings.First(
				group => group.MediaSource.Equals(e.NewMediaSource));
			SelectorViewModel.SelectedCollectionCategoryGrouping = newValue;
		}

		private void SubscribeToEvents()
		{
			// Base() maps the selected source to its base, so only the AllMusic family follows
			// music source changes.
			if (SelectorViewModel.SelectedCollectionCategoryGrouping.MediaSource.Base().Equals(MediaSource.AllMusic))
			{
				Api.NodeRegistry.Desktop.MusicSourceChangedEvent += this.OnActiveMusicSourceChanged;
			}
		}

		private void UnsubscribeFromEvents()
		{
			Api.NodeRegistry.Desktop.MusicSourceChangedEvent -= this.OnActiveMusicSourceChanged;
		}

		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				UnsubscribeFromEvents();
			}
			base.Dispose(isDisposing);
		}
	}
}
