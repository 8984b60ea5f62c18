// The translator configuration layers call SyncObject.GetSyncObjectConfigDataSourceInfo/GetGeneralConfigInfo,
// DataSources.ConfigDataSourceInfo and Error.SetAPIErrorWithDescription, which are internal.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("iAnywhere.SyncApi.Translators.WinVista")]
[assembly: InternalsVisibleTo("iAnywhere.SyncApi.Translators.MSOL")]
[assembly: InternalsVisibleTo("iAnywhere.SyncApi.Translators.Google")]
[assembly: InternalsVisibleTo("iAnywhere.SyncApi.Translators.GrpWse")]
[assembly: InternalsVisibleTo("iAnywhere.SyncApi.Translators.LtNts4")]
// The tests end a sync the way the engine's EndSync event does where Mono's Dispatcher cannot carry it.
[assembly: InternalsVisibleTo("CalneVio.Tests")]
