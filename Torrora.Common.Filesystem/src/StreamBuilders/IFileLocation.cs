/*
 * A location backed by a file, exposing that file's path.
 */
using System;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Logging;
using Exception=System.Exception;

namespace Torrora.Common.Filesystem.StreamBuilders
{
	public interface IFileLocation : ILocation
	{
		IFilePath FilePath { get; }
	}
}
