/*
 * Wraps one or more native paths as an enumerable and reports, when disposed, whether the work
 * should be undone. Callers enumerate the paths, set RollBack on failure, then dispose, which
 * hands that flag to the completion callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrora.Common.Filesystem
{
	public class NativePathEx : Utilities.DisposableBase, IEnumerable<string>
	{
		readonly Action<bool> _completeAction;
		readonly IList<string> _nativePaths;

		internal NativePathEx( IList<string> nativePaths, Action<bool> completeAction = null )
		{
			_completeAction = completeAction;
			_nativePaths = nativePaths;
		}

		internal NativePathEx( string nativePath, Action<bool> completeAction = null )
			: this( new List<string> { nativePath }, completeAction )
		{
		}

		public bool RollBack { get; set; }

		public bool IsVolumeSelected => DriveQualifiedPath != null;
		public IFilePath DriveQualifiedPath { get; set; }

		protected override void Dispose( bool disposing )
		{
			// The callback runs only on explicit disposal, not from a finalizer pass.
			if( disposing && _completeAction != null )
			{
				_completeAction( RollBack );
			}

			base.Dispose( disposing );
		}

		public IEnumerator<string> GetEnumerator()
		{
			return _nativePaths.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
