using System.Linq;
using CalneVio.Common.Commands;
using CalneVio.Services.DeviceManager;
using Torrora.Media.Sync;

namespace CalneVio.Media.Controllers
{
    /// <summary>
    /// Decides whether a feature can run on the device the media engine has selected.
    /// </summary>
    internal interface IFeatureSupportArbiter
    {
        bool IsFeatureSupported(IBBMusicSyncAPI api);
    }

    internal static class FeatureUtilities
    {
        /// <summary>
        /// False with no selected device; otherwise the arbiter's answer.
        /// </summary>
        public static bool IsFeatureSupportedByCurrentDevice(IBBMusicSyncAPI api, IFeatureSupportArbiter arbiter)
        {
            return api.SelectedDevice != null && arbiter.IsFeatureSupported(api);
        }
    }

    /// <summary>
    /// Supported only when every arbiter given supports its feature.
    /// </summary>
    internal sealed class AndFeatureSupportArbiter : IFeatureSupportArbiter
    {
        private readonly IFeatureSupportArbiter[] _arbiters;

        public AndFeatureSupportArbiter(params IFeatureSupportArbiter[] arbiters)
        {
            _arbiters = arbiters;
        }

        public bool IsFeatureSupported(IBBMusicSyncAPI api)
        {
            return _arbiters.All(arbiter => arbiter.IsFeatureSupported(api));
        }
    }

    /// <summary>
    /// A media feature is supported when its sync service exists and its last refresh did not fail.
    /// </summary>
    internal abstract class ServiceFeatureSupportArbiter<TService> : IFeatureSupportArbiter where TService : class, ISyncService
    {
        public bool IsFeatureSupported(IBBMusicSyncAPI api)
        {
            TService service = api.GetService<TService>();
            return service != null && service.ServiceRefreshFailureReason == ServiceRefreshFailedReason.None;
        }
    }

    internal sealed class MusicFeatureSupportArbiter : ServiceFeatureSupportArbiter<MusicService>
    {
    }

    internal sealed class PictureFeatureSupportArbiter : ServiceFeatureSupportArbiter<PictureSyncService>
    {
    }

    internal sealed class VideoFeatureSupportArbiter : ServiceFeatureSupportArbiter<VideoSyncService>
    {
    }

    /// <summary>
    /// Organizer data sync runs on the device the device manager holds as current.
    /// </summary>
    internal sealed class PIMFeatureSupportArbiter : IFeatureSupportArbiter
    {
        public bool IsFeatureSupported(IBBMusicSyncAPI api)
        {
            return MediaSyncApplication.Resolver.Resolve<IDeviceManager>().CurrentDevice != null;
        }
    }

    internal static class MediaSyncAppController
    {
        /// <summary>
        /// The program-wide "Sync All" command runs on the current device; disabling it takes the device away.
        /// </summary>
        public static void EnableGlobalSyncCommand(bool enable)
        {
            ApplicationCommands.SyncAllCommand.Device = enable ? MediaSyncApplication.Resolver.Resolve<IDeviceManager>().CurrentDevice : null;
        }
    }
}
