using System.Runtime.CompilerServices;

// CalneVio.Services.FileSystem's DFTP file system derives from FileSystem (internal constructor), uses Win32PathOperations and registers
// its IFileSystemFactory with the FileSystemSelector.
[assembly: InternalsVisibleTo("CalneVio.Services.FileSystem")]
