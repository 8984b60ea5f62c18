namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     The Win32 file system seen through a unified drive root: paths under the unified root are mapped to the
	///     volume's Win32 root for every call and mapped back in the results.
	/// </summary>
	public class UnifiedFileSystem : Win32FileSystem
	{
		public UnifiedFileSystem(string unifiedRootPath, string volumeRootPath)
			: base(new Win32PathOperations(), new UnifiedPathToWin32FixedPathConverter(unifiedRootPath, volumeRootPath))
		{
		}
	}
}
