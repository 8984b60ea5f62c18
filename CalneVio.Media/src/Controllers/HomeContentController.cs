/*
 * Builds and maintains the home screen's rows for one node, which is looked up by its pin. A
 * desktop node gets two album rows for the two music sources and asks the view model to pick the
 * active one. A device node gets a single device album row. Both kinds also get picture, video and
 * document rows. Event subscriptions depend on the node type: desktop music-source changes re-pick
 * the active row, and device disconnects dispose every row and rebuild them later at background
 * priority. Dispose removes those subscriptions.
 */
using System;
using CalneVio.Common.Interface;
using CalneVio.Media.Converters;
using CalneVio.Media.View;
using CalneVio.Media.ViewModel;
using CalneVio.Media.ViewModel.Home;
using Torrora.Media;
using Torrora.Media.Sync.SyncNodes;
using System.Windows.Threading;
using DefaultThumbHelperDocs = CalneVio.Media.Controllers.Docs.DefaultThumbHelperDocs;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// Controller for Home content.
    /// </summary>
    internal class HomeContentController : ControllerBase
    {
        /// <summary>
        /// Node must be resolved before SubscribeToEvents, which branches on its type. A node that
        /// is not a DesktopNode is cast to DeviceNode, so any other node type throws
        /// InvalidCastException. A null node passes that cast and then fails when its Device is
        /// read.
        /// </summary>
        public HomeContentController(HomeContentViewModel viewModel, uint pin) : base(viewModel)
        {
            ViewModel = viewModel;

            Node = Api.NodeRegistry.GetNode(pin);

            SubscribeToEvents();
        }

        private HomeContentViewModel ViewModel { get; set; }
        
        internal INode Node { get; set; }

        /// <summary>
        /// Creates the ViewModels and sets it as the DataContext for the RowControls.
        /// </summary>
        internal void CreateHomeItemViewModels()
        {
            // One default audio thumb helper is shared by both desktop music rows.
            var defaultAudioThumb = new DefaultThumbHelperBase(new GenericThumb("pack://application:,,,/CalneVio.Common;Component/Resources/ic_default_audio_dark.png").Thumb);
            if (Node is DesktopNode)
            {
                var musicContentITunes = new HomeDesktopAlbumsViewModel(MediaSource.Itunes, Node, defaultAudioThumb);
                musicContentITunes.ViewSource = new HomeItemView(musicContentITunes);
                ViewModel.MusicContentITunes = musicContentITunes;

                var musicContentWMP = new HomeDesktopAlbumsViewModel(MediaSource.Wmp, Node, defaultAudioThumb);
                musicContentWMP.ViewSource = new HomeItemView(musicContentWMP);
                ViewModel.MusicContentWMP = musicContentWMP;

                // Both desktop music rows are stored on the view model, and SetActiveMusicContent
                // is then called to choose between them.
                ViewModel.SetActiveMusicContent();
            }
            else
            {
                var musicItemViewModel = new HomeDeviceAlbumsViewModel(Node, defaultAudioThumb);
                musicItemViewModel.ViewSource = new HomeItemView(musicItemViewModel);
                ViewModel.ActiveMusicContent = musicItemViewModel;
            }

            // The picture, video and document rows are created for every node type, each with the
            // media source that the node associates with its category.
            var picturesContent = new HomePicturesViewModel(Node.GetAssociatedMediaSource(MediaSource.Photos), Node, new DefaultThumbHelperBase(new GenericThumb("pack://application:,,,/CalneVio.Common;Component/Resources/ic_default_pictures_dark.png").Thumb));
            picturesContent.ViewSource = new HomeItemView(picturesContent);
            ViewModel.PicturesContent = picturesContent;

            var videoContent = new HomeVideosViewModel(Node.GetAssociatedMediaSource(MediaSource.Videos), Node, new DefaultThumbHelperBase(new GenericThumb("pack://application:,,,/CalneVio.Common;Component/Resources/ic_default_videos_dark.png").Thumb));
            videoContent.ViewSource = new HomeItemView(videoContent);
            ViewModel.VideosContent = videoContent;

            // Documents use the DefaultThumbHelperDocs alias rather than the base helper that the
            // other rows use.
            var documentsContent = new HomeDocumentsViewModel(Node.GetAssociatedMediaSource(MediaSource.Documents), Node, new DefaultThumbHelperDocs(new GenericThumb("pack://application:,,,/CalneVio.Common;Component/Resources/ic_default_document_dark.png").Thumb));
            documentsContent.ViewSource = new HomeItemView(documentsContent);
            ViewModel.DocumentsContent = documentsContent;
        }

        /// <summary>
        /// After the active row is re-chosen, warnings are refreshed only when it is a desktop
        /// album row. For a device row the `as` cast yields null and nothing more happens.
        /// </summary>
        private void OnMusicSourceChanged(object sender, MusicSourceChangedEventArgs e)
        {
            ViewModel.SetActiveMusicContent();

            // if the content is present for the desktop node the update warnings
            var musicContent = ViewModel.ActiveMusicContent as HomeDesktopAlbumsViewModel;
            if (musicContent != null)
            {
                musicContent.Controller.UpdateMusicSourceWarnings();
            }
        }

        private void OnDeviceConnected(object sender, EventArgs e)
        {
            // This direct cast throws if the view model's ViewSource is not a HomeView.
            var view = (HomeView)ViewModel.ViewSource;
            view.PerformRenderOptimization(DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// The existing rows are disposed and nulled first, so that the rebuild queued through
        /// InvokeHandler at Background priority starts from empty slots.
        /// </summary>
        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            DisposeHomeItemViewModels();
            InvokeHandler(CreateHomeItemViewModels, DispatcherPriority.Background);
        }

        private void DisposeHomeItemViewModels()
        {
            DisposeHomeRowViewModel(ViewModel.ActiveMusicContent);
            ViewModel.ActiveMusicContent = null;

            DisposeHomeRowViewModel(ViewModel.PicturesContent);
            ViewModel.PicturesContent = null;

            DisposeHomeRowViewModel(ViewModel.VideosContent);
            ViewModel.VideosContent = null;

            DisposeHomeRowViewModel(ViewModel.DocumentsContent);
            ViewModel.DocumentsContent = null;
        }

        /// <summary>
        /// A null slot, such as one already cleared by an earlier disconnect, is skipped. Otherwise
        /// the view is detached before the row is disposed.
        /// </summary>
        private void DisposeHomeRowViewModel(HomeItemViewModel homeRowViewModel)
        {
            if (homeRowViewModel != null)
            {
                homeRowViewModel.ViewSource = null;
                homeRowViewModel.Dispose();
            }
        }

        private void SubscribeToEvents()
        {
            if (Node is DesktopNode)
            {
                Api.NodeRegistry.Desktop.MusicSourceChangedEvent += OnMusicSourceChanged;
            }
            else
            {
                var deviceNode = (DeviceNode)Node;
                deviceNode.Device.DeviceConnected += OnDeviceConnected;
                deviceNode.Device.DeviceDisconnected += OnDeviceDisconnected;
            }
        }

        /// <summary>
        /// This mirrors SubscribeToEvents and must see the same node type so that the same handlers
        /// are removed from the same source.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (Node is DesktopNode)
            {
                Api.NodeRegistry.Desktop.MusicSourceChangedEvent -= OnMusicSourceChanged;
            }
            else
            {
                var deviceNode = (DeviceNode) Node;
                deviceNode.Device.DeviceConnected -= OnDeviceConnected;
                deviceNode.Device.DeviceDisconnected -= OnDeviceDisconnected;
            }
        }

        /// <summary>
        /// Handlers are removed only on an explicit dispose, so the node's events stop referencing
        /// this controller before the base class releases its own state.
        /// </summary>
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
