using System;
using System.Collections.Generic;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     A UNC path (\\server\share\rest) split into its host and the part after it.
	/// </summary>
	public class UncPath
	{
		public UncPath(string path, string hostName, string remainingPath)
		{
			OriginalPath = path;
			HostName = hostName;
			RemainingPath = remainingPath;
		}

		public string OriginalPath { get; private set; }

		public string HostName { get; private set; }

		/// <summary>The part after "\\host\", e.g. "share\folder"; empty for "\\host".</summary>
		public string RemainingPath { get; private set; }

		/// <summary>True for a path that names only a host (\\server).</summary>
		public bool IsHostNameOnly
		{
			get { return RemainingPath.Length == 0; }
		}

		/// <summary>The share root, \\host\share.</summary>
		public string RootPath
		{
			get
			{
				var separator = RemainingPath.IndexOf('\\');
				var share = separator < 0 ? RemainingPath : RemainingPath.Substring(0, separator);
				return Win32FileSystem.UncPrefix + HostName + Win32FileSystem.DirectorySeperator + share;
			}
		}

		/// <summary>The long path form \\?\UNC\host\rest, which Win32 calls take without normalizing it.</summary>
		public string WithDisabledNormalization
		{
			get { return @"\\?\UNC\" + HostName + (IsHostNameOnly ? string.Empty : Win32FileSystem.DirectorySeperator + RemainingPath); }
		}

		public override string ToString()
		{
			return OriginalPath;
		}

		/// <summary>
		///     True for a path of the form \\host[\rest] (not the \\?\ and \\.\ device forms); gives the host and the rest.
		/// </summary>
		public static bool CheckIsUncPath(string path, out string hostName, out string remainingPath)
		{
			hostName = null;
			remainingPath = null;
			if (path == null || !path.StartsWith(Win32FileSystem.UncPrefix, StringComparison.Ordinal) || path.Length == 2 ||
			    path[2] == '\\' || path[2] == '?' || path[2] == '.')
			{
				return false;
			}

			var rest = path.Substring(2).TrimEnd('\\');
			var separator = rest.IndexOf('\\');
			hostName = separator < 0 ? rest : rest.Substring(0, separator);
			remainingPath = separator < 0 ? string.Empty : rest.Substring(separator + 1);
			return hostName.Length > 0;
		}
	}

	/// <summary>
	///     Gives the UncPath of a path, or null when it is not a UNC path; parsed paths are kept for later lookups.
	/// </summary>
	public class UncPathRepository
	{
		private readonly Dictionary<string, UncPath> _uncPaths = new Dictionary<string, UncPath>(StringComparer.OrdinalIgnoreCase);
		private readonly object _uncPathsLock = new object();

		public UncPath GetUncPath(string path)
		{
			string hostName, remainingPath;
			if (!UncPath.CheckIsUncPath(path, out hostName, out remainingPath))
			{
				return null;
			}

			lock (_uncPathsLock)
			{
				UncPath uncPath;
				if (!_uncPaths.TryGetValue(path, out uncPath))
				{
					uncPath = new UncPath(path, hostName, remainingPath);
					_uncPaths[path] = uncPath;
				}
				return uncPath;
			}
		}
	}

	public class NetworkPathNotReadyException : DriveNotReadyException
	{
		public NetworkPathNotReadyException()
			: base("Network path was not ready.")
		{
		}
	}
}
