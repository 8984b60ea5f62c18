// A namespace that some sources import but take no type from (AccessorFactoryDocsSession,
// AccessorFactoryImportFolders, DocsSessionDataAccess, ImportFolderDataAccess; the transport types they use are
// in Torrora.Media.Transport). It is declared here so the imports resolve.
namespace Torrora.Media.DataAccess.Transport { }
