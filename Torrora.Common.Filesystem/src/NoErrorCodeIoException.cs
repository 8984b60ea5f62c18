/*
 * IOException built from a message alone, with no error code.
 */
using System.IO;

namespace Torrora.Common.Filesystem
{
	public class NoErrorCodeIoException : IOException
	{
		public NoErrorCodeIoException(string reason) : base(reason)
		{
		}
	}
}
