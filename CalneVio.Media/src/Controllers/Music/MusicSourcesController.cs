using System.Threading;
using System.Windows.Threading;
using CalneVio.Services.Device.Interfaces;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;
using CalneVio.Media.ViewModel.Music;

namespace CalneVio.Media.Controllers.Music
{
	/// <summary>
	/// Controller class for MusicSourcesViewModel objects.
	/// </summary>
	internal class MusicSourcesController : ControllerBase
	{
		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the MusicSourcesController class.
		/// </summary>
		/// <param name="viewModel">Music Sources View Model.</param>
		public MusicSourcesController( MusicSourcesViewModel viewModel ) : base( viewModel )
		{
			MusicSourcesViewModel = viewModel;
			SubscribeToEvents();
		} //MusicSourcesController

		#endregion Constructors
		#region Properties (1)
	
		// Private Properties (1) 

		/// <summary>
		/// Gets or sets the view model.
		/// </summary>
		/// <value>The view model.</value>
		private MusicSourcesViewModel MusicSourcesViewModel { get; set; }
		#endregion Properties

		#region Methods (6)

		// Internal Methods (1) 

		/// <summary>
		/// Initialize the music sources controller.
		/// </summary>
		internal void Initialize()
		{
			RefreshMusicSources();
		} //Initialize

		// Private Methods (5) 

		/// <summary>
		/// Refreshes the music sources if something changes.
		/// </summary>
		private void RefreshMusicSources()
		{
			// The list is rebuilt through InvokeHandler so the view model collection is changed on
			// the dispatcher.
			InvokeHandler( new ThreadStart( () =>
			{
				MusicSourcesViewModel.MusicSources.Clear();

				MediaSource newMusicSource = MediaSource.Undefined;
				foreach ( MediaSource source in Api.NodeRegistry.Desktop.DataSourceDetectors.Keys )
				{
					// Only iTunes and file-system music are listed, and only a listed key can
					// become the fallback selection.
					if ( source == MediaSource.Itunes || source == MediaSource.FileSystemMusic )
					{
						MusicSourcesViewModel.MusicSources.Add( source );
					}

					// The first listed key is picked, then replaced by the current selection if that is
					// still detected. For example, keys A, B, C with B selected gives B; with
					// nothing matching it gives the first listed one of them.
					if ( ( ( newMusicSource == MediaSource.Undefined ) && ( source == MediaSource.Itunes || source == MediaSource.FileSystemMusic ) ) ||
						( source == MusicSourcesViewModel.SelectedMusicSource ) )
					{
						newMusicSource = source;
					}
				}
				MusicSourcesViewModel.SelectedMusicSource = newMusicSource;
			} ), DispatcherPriority.Normal );
		} //RefreshMusicSources

		/// <summary>
		/// Gets or sets the selected music source.
		/// </summary>
		/// <value>The selected music source.</value>
		internal MediaSource SelectedMusicSource
		{
			get
			{
				// The getter and setter go straight to the desktop node; the view model is updated
				// only through MusicSourceChangedEvent.
				return Api.NodeRegistry.Desktop.ActiveMusicSource;
			} //get
			set
			{
				// tell the desktop node to change the active music source as appropriate.
				Api.NodeRegistry.Desktop.ChangeActiveMusicSource( value );
			} //set
		} //SelectedMusicSource

		/// <summary>
		/// Called when [active music source changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="Torrora.Media.Sync.SyncNodes.MusicSourceChangedEventArgs"/> instance containing the event data.</param>
		private void OnActiveMusicSourceChanged( object sender, MusicSourceChangedEventArgs e )
		{
			// This keeps the view model in step with the node, whoever caused the change.
			MusicSourcesViewModel.SelectedMusicSource = e.NewMediaSource;
		} //OnActiveMusicSourceChanged

		/// <summary>
		/// Subscribe to relevent events.
		/// </summary>
		private void SubscribeToEvents()
		{
			Api.NodeRegistry.Desktop.MusicSourceChangedEvent += OnActiveMusicSourceChanged;
		} //SubscribeToEvents

		/// <summary>
		/// Unsubscribes from events.
		/// </summary>
		private void UnsubscribeFromEvents()
		{
			Api.NodeRegistry.Desktop.MusicSourceChangedEvent -= OnActiveMusicSourceChanged;
		} //UnsubscribeFromEvents

		#endregion Methods

		/// <summary>
		/// Cleanup resources
		/// </summary>
		/// <param name="isDisposing">if set to <c>true</c> [is disposing].</param>
		protected override void Dispose( bool isDisposing )
		{
			if ( isDisposing )
			{
				// Detaching here keeps the long-lived desktop node from holding this controller
				// after disposal.
				UnsubscribeFromEvents();
			}

			base.Dispose( isDisposing );
		} //Dispose
	}
}
