/*
 * Maps paths between a unified root and a Win32 root by swapping the prefix. Both roots are stored
 * without trailing backslashes.
 */
using System;
using System.Text;

namespace Torrora.Common.Filesystem
{
	internal class UnifiedPathToWin32FixedPathConverter : IPathFormatConverter
	{
		readonly string _unifiedRoot;
		readonly string _win32Root;
		readonly int _lengthUnifiedRoot;
		readonly int _lengthWin32Root;

		public UnifiedPathToWin32FixedPathConverter( string unifiedRootPath, string bb10RootPath )
		{
			_unifiedRoot = unifiedRootPath.TrimEnd( '\\' );
			_win32Root = bb10RootPath.TrimEnd( '\\' );

			_lengthUnifiedRoot = _unifiedRoot.Length;
			_lengthWin32Root = _win32Root.Length;
		}

		public string ConvertTo( string path )
		{
			if( path == null ||
			    ! path.StartsWith( _unifiedRoot ) )
			{
				return path;
			}

			var sb = new StringBuilder( path );
			sb.Remove( 0, _lengthUnifiedRoot );
			sb.Insert( 0, _win32Root );

			// A path equal to the root would end up as a bare root, so a backslash is appended:
			// with roots "U:\" and "C:\data\", "U:" becomes "C:\data\".
			if( sb.Length == _lengthWin32Root )
			{
				sb.Append( '\\' );
			}

			return sb.ToString();
		}

		public string ConvertBack( string path )
		{
			if( path == null ||
			    ! path.StartsWith( _win32Root ) )
			{
				return path;
			}

			var sb = new StringBuilder( path );
			sb.Remove( 0, _lengthWin32Root );
			sb.Insert( 0, _unifiedRoot );

			// No backslash is added on the way back, so "C:\data" becomes "U:".
			return sb.ToString();
		}
	}
}
