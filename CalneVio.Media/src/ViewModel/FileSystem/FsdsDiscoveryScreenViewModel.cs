/*
 * Abstract discovery screen for a file-system sync feature, typed by its concrete sync and import
 * services. The constructor passes the media configuration section and the setting name to the
 * base. It then creates a discovery screen controller bound to this instance, and builds the
 * additional content from the strings source and the two help types.
 */
namespace CalneVio.Media.ViewModel.FileSystem
{
    using Microsoft.Practices.Unity;
    using Torrora.Application.Utilities.Configuration;
    using CalneVio.Common.Commands;
    using CalneVio.Common.ViewModel;
    using CalneVio.Media.Controllers.FileSystem;
    using Torrora.Media.Sync;
    using Constants = CalneVio.Common.Resources.Language;

    internal abstract class FsdsDiscoveryScreenViewModel<TSyncService, TImportService>: DiscoveryScreenViewModelBase
        where TSyncService : FsdsSyncService
        where TImportService : FsdsImportService
    {
        internal FsdsDiscoveryScreenViewModel(
            IUnityContainer unityContainer,
            FeatureViewModelBase featureViewModel,
            IFsdsStrings fsdsStrings,
            string showDiscoveryScreenSettingName,
            HelpType syncHelpType,
            HelpType importHelpType)
            : base(unityContainer, featureViewModel, MediaConfiguration.MediaSection, showDiscoveryScreenSettingName)
        {
            Controller = new FsdsDiscoveryScreenController<TSyncService, TImportService>(this);
            AdditionalContent = new AdditionalContentViewModel(fsdsStrings, syncHelpType, importHelpType);
        }
    }
}
