// Namespaces that sources of this part import but take no type from. They are declared here so the imports resolve.
// Desktop.Common.*: the older root namespace of CalneVio.Common that some sources still name.
global using Desktop = CalneVio;
// The views derive from CalneVio.Common's ViewBase, not from the WPF list-view ViewBase their files also import.
global using ViewBase = CalneVio.Common.View.ViewBase;
// Constants.ViewDeviceConnectionWaitTime, Constants.SyncAll: CalneVio.Common's constants namespace.
global using Constants = CalneVio.Common.Constants;
// ApplicationCommands.SyncAllCommand etc.: CalneVio.Common's commands, not WPF's class of the same name.
global using ApplicationCommands = CalneVio.Common.Commands.ApplicationCommands;

namespace CalneVio.Common.Base { }
namespace CalneVio.Common.CacheProvider { }
namespace CalneVio.Common.Collections { }
namespace CalneVio.Common.Diagnostics { }
namespace CalneVio.Common.Discovery { }
namespace CalneVio.Common.Logging { }
namespace CalneVio.Common.MediaInfo { }
namespace CalneVio.Common.Services { }
namespace CalneVio.Common.Utilities { }
namespace CalneVio.Common.ViewModel.Messages { }
namespace CalneVio.Media.Controllers.Photos { }
namespace CalneVio.Media.Controllers.WindowsSceneChange { }
namespace CalneVio.Media.Core { }
namespace CalneVio.Media.DragAndDrop { }
namespace CalneVio.Media.Util { }
namespace CalneVio.Media.Util.Image { }
namespace CalneVio.Media.Utils { }
namespace CalneVio.Media.ViewModel.Common { }
namespace CalneVio.Media.ViewModel.Presets { }
namespace CalneVio.Media.ViewModel.TreeView { }
namespace CalneVio.Media.ViewModel.VisualMedia { }
namespace CalneVio.Services.CacheProvider { }
namespace CalneVio.Services.Interfaces.MessageBox { }
namespace Torrora.Common.Collections { }
namespace Torrora.Common.Datatypes.Collections { }
namespace Torrora.Common.Datatypes.Logging { }
namespace Torrora.Common.Graphics { }
namespace Torrora.Common.Serialization { }
namespace Torrora.Common.Utilities.Enums { }
namespace Torrora.Common.Utilities.Strings { }
namespace Torrora.Media.CommandRunner.ComputerOperations { }
namespace Torrora.Media.CommandRunner.SyncOperations { }
namespace Torrora.Media.Device.Helper { }
namespace Torrora.Media.ExceptionData { }
namespace Torrora.Media.IFsds { }
namespace Torrora.Media.Image { }
namespace Torrora.Media.PIM { }
namespace Torrora.Media.Sync.SyncContactInfo { }
