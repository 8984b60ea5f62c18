// Namespaces that some sources import but take no type from (DataCommand, DeleteCommand, ConditionalDeleteCommand,
// IDataCommand, ICopyCommand, IProgressDefinition, StreamLocation, BlockableAction, CopyCommandEx). They are
// declared here so the imports resolve.
namespace Torrora.Common.Diagnostics { }
namespace Torrora.Media.Database { }
namespace Torrora.Media.Database.Data.Persistence { }
namespace Torrora.Common.Utilities.Validation { }
