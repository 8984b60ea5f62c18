// Names the module's files use for names the program has under another name: its older root namespace (Desktop.*),
// the Common constants namespace, the backup data type bits and the auto backup frequency.
global using Desktop = CalneVio;
global using Constants = CalneVio.Common.Constants;
global using BackupFileDataType = CalneVio.Services.Device.BackupRestore.BackupDataType;
global using FrequencyType = CalneVio.BackupRestore.ViewModel.AutoBackupFrequency;
// BackupRestoreViewModel imports the Prism 4 event namespace; its events (CalneVio.Services.Device, CalneVio.Services.DeviceManager) are the Composite ones.
global using IEventAggregator = Microsoft.Practices.Composite.Events.IEventAggregator;
global using ThreadOption = Microsoft.Practices.Composite.Presentation.Events.ThreadOption;

// Namespaces the module's files import that hold no type in the program. A namespace exists only through a type, so
// each holds one empty internal marker.
namespace CalneVio.BackupRestore.Controls.Wizard { internal static class NamespaceMarker { } }
namespace CalneVio.BackupRestore.Model.Events { internal static class NamespaceMarker { } }
namespace CalneVio.BackupRestore.View.Dialog { internal static class NamespaceMarker { } }
namespace CalneVio.BackupRestore.ViewModel.Helpers { internal static class NamespaceMarker { } }
namespace CalneVio.BackupRestore.ViewModel.DeviceWizard { internal static class NamespaceMarker { } }
namespace CalneVio.BackupRestore.ViewModel.WizardSettingsViewModel { internal static class NamespaceMarker { } }
namespace CalneVio.Common.Presentation.Service { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.Presentation.Dialog { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.Ribbon { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.Log { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.Logging { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.Navigation { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.Collections { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.CommandLoader { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.DeviceLoader { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.Win32API { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Common.ViewModel.Commands { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Resources { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Pim { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Common.Logging { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Logging.LogEvents { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Device.Api.Exceptions { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Device.Communication { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Device.MediaCard { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Device.Messages { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Device.ModelParam.Interfaces { internal static class BackupRestoreNamespaceMarker { } }
namespace CalneVio.Services.Device.Interfaces.Identity { internal static class BackupRestoreNamespaceMarker { } }
