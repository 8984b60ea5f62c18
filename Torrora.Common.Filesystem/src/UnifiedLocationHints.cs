/*
 * Records, per normalized path, the volume types it is known to exist on, as a flag set. Add ORs a
 * type into the set, and Remove clears it and drops the entry once no flag remains. Contains tests
 * one type. Paths compare case-insensitively, and one lock serializes all access.
 */
using System;
using System.Collections.Generic;

namespace Torrora.Common.Filesystem
{
	public class UnifiedLocationHints
	{
		readonly IDictionary<string, UnifiedVolumeType> _existingLocationHints = new Dictionary<string, UnifiedVolumeType>( StringComparer.InvariantCultureIgnoreCase );
		readonly object _existingLocationLock = new object();

		public void Add( string originalPath, UnifiedVolumeType locationHint )
		{
			lock( _existingLocationLock )
			{
				// A path that already carries a location key must carry the key for the hint being
				// added, or the call throws.
				if( DriveMapping.HasLocationKey( originalPath ) &&
				   ! DriveMapping.HasLocationKey( originalPath, locationHint ) )
				{
					throw new InvalidOperationException( "[UnifiedFilesystem] Add - volume conflict" );
				}

				var normalPath = DriveMapping.RemoveLocationKey( originalPath );
				if( ! _existingLocationHints.ContainsKey( normalPath ) )
				{
					_existingLocationHints.Add( normalPath, UnifiedVolumeType.None );
				}

				_existingLocationHints[ normalPath ] |= locationHint;
			}
		}

		public void Remove( string originalPath, UnifiedVolumeType locationHint )
		{
			lock( _existingLocationLock )
			{
				var normalPath = DriveMapping.RemoveLocationKey( originalPath );
				if( _existingLocationHints.ContainsKey( normalPath ) )
				{
					_existingLocationHints[ normalPath ] &= ~locationHint;
					if( _existingLocationHints[ normalPath ] == UnifiedVolumeType.None )
					{
						_existingLocationHints.Remove( normalPath );
					}
				}
			}
		}

		public bool Contains( string originalPath, UnifiedVolumeType type )
		{
			lock( _existingLocationLock )
			{
				originalPath = DriveMapping.RemoveLocationKey( originalPath );

				UnifiedVolumeType volumeTypes;
				// A combined type passes HasFlag only when every one of its flags is recorded.
				return _existingLocationHints.TryGetValue( originalPath, out volumeTypes ) &&
					   volumeTypes.HasFlag( type );
			}
		}
	}
}
