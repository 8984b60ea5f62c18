using System;
using Microsoft.Practices.Unity;
using CalneVio.Media.ViewModel;
using Torrora.Media;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers {
  /// <summary>
  /// Represents the controller for the <see cref="TopMainContentViewModel"/> view model.
  /// </summary>
  internal class TopMainContentController : ControllerBase {
    /// <summary>
    /// A reference to the BBMusicSyncAPI instance.
    /// </summary>
    private readonly IBBMusicSyncAPI _api;

    /// <summary>
    /// Gets or sets the corresponding view model.
    /// </summary>
    public TopMainContentViewModel ViewModel { get; set; }

    /// <summary>
    /// Initializes a new instance of the TopMainContentController class.
    /// </summary>
    public TopMainContentController ( TopMainContentViewModel viewModel )
      : base ( viewModel ) {
      // The API instance is resolved once from the application container when the controller is
      // constructed.
      this._api = MediaSyncApplication.Resolver.Resolve<IBBMusicSyncAPI> ();
      this.ViewModel = viewModel;
    }

    /// <summary>
    /// Performs no action.
    /// </summary>
    public void AddNotificationMessage ( uint devicePin, MediaType mediaType, String message ) {
      // Callers may pass any arguments; nothing is stored or shown, so this method has no effect
      // on state.
      return;
    }

    /// <summary>
    /// Performs no action.
    /// </summary>
    public void ClearNotificationMessage ( uint devicePin, MediaType mediaType, String message ) {
      // Like AddNotificationMessage, this ignores its arguments and changes nothing.
      return;
    }
  }
}
