/*
 * Document feature: supplies visual media browser view models for documents. Both use document
 * strings, the details view and a generic document icon as the default thumbnail, with the Docs
 * source for the computer and DocsOnDevice for a device. The base class calls these factories and
 * registers what they produce.
 */
namespace CalneVio.Media.ViewModel.Docs {
    using CalneVio.Common;
    using CalneVio.Common.Resources;
    using CalneVio.Media.Controllers.Docs;
    using CalneVio.Media.ViewModel.VisualMedia;
    using Torrora.Media;
    using Torrora.Media.Sync.SyncNodes;
    using VideosViewModel = CalneVio.Media.ViewModel.VisualMedia.VisualMediaViewModel;

    public class DocsViewModel :VisualMediaFeatureViewModelBase {
        internal DocsViewModel() {
            this.Controller = new DocsController(this);
        }

        // Create the computer's view model
        public override void CreateDesktopViewModels(DesktopNode desktopNode) {
            // Assigned to the base field _foldersViewModel, which the base registers as desktop
            // content and uses as the desktop collection provider. The computer always uses
            // ordinal 0.
            _foldersViewModel = new VideosViewModel(new DocsStrings(), MediaSource.Docs, desktopNode, 0, 
                                                    new DefaultThumbHelperDocs(
                                                        new CalneVio.Media.Converters.GenericThumb("pack://application:,,,/CalneVio.Common;Component/Resources/ic_default_document_dark.png").Thumb)) { ActiveView = ActiveView.Details };
        }

        public override VideosViewModel CreateDeviceViewModel(DeviceNode deviceNode, int deviceOrdinal) {
            var viewModel = new VideosViewModel(new DocsStrings(), MediaSource.DocsOnDevice, deviceNode, deviceOrdinal, 
                                                new DefaultThumbHelperDocs(
                                                    new CalneVio.Media.Converters.GenericThumb("pack://application:,,,/CalneVio.Common;Component/Resources/ic_default_document_dark.png").Thumb)) { ActiveView = ActiveView.Details };
                      
            
            return (viewModel);
        }
    };
}
