/*
 * Swaps the unified root prefix of a path for the BB10 root and back, returning null or
 * non-matching paths unchanged.
 */
using System;
using System.Text;

namespace Torrora.Common.Filesystem
{
	internal class UnifiedPathToBb10Path : IPathFormatConverter
	{
		readonly string _unifiedRootPath;
		readonly string _bb10RootPath;
		readonly int _lengthUnified;
		readonly int _lengthBb10Path;

		public UnifiedPathToBb10Path( string unifiedRootPath, string bb10RootPath )
		{
			_unifiedRootPath = unifiedRootPath;
			_bb10RootPath = bb10RootPath;
			_lengthUnified = unifiedRootPath.Length;
			_lengthBb10Path = bb10RootPath.Length;
		}

		public string ConvertTo( string path )
		{
			// StartsWith with a single string argument compares using the current culture.
			if( path == null ||
			    ! path.StartsWith( _unifiedRootPath ) )
			{
				return path;
			}

			var sb = new StringBuilder( path );
			// Only the root's length is cut from the front and the other root is inserted, so
			// roots "/u" and "/bb" turn "/u/a.txt" into "/bb/a.txt".
			sb.Remove( 0, _lengthUnified );

			return sb.Insert( 0, _bb10RootPath ).ToString();
		}

		public string ConvertBack( string path )
		{
			if( path == null ||
			    ! path.StartsWith( _bb10RootPath ) )
			{
				return path;
			}

			var sb = new StringBuilder( path );
			sb.Remove( 0, _lengthBb10Path );

			return sb.Insert( 0, _unifiedRootPath ).ToString();
		}
	}
}
