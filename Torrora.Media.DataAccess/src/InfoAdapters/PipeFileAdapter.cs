/*
 * Fixes FileAdapter to pipe-delimited formatting. One constructor creates default file access
 * commands; the other accepts supplied ones.
 */
namespace Torrora.Media.DataAccess.InfoAdapters
{
	public class PipeFileAdapter : FileAdapter
	{
		public PipeFileAdapter(ObjectVersions objectVersions)
			: base(objectVersions, new PipeFileFormatter(), new FileAccessCommands())
		{
		}

		public PipeFileAdapter(ObjectVersions objectVersions, IFileAccessCommands fileAccessCommands)
			: base(objectVersions, new PipeFileFormatter(), fileAccessCommands)
		{
		}
	}
}
