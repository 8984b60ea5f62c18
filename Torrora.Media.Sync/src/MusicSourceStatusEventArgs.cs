/*
 * Event data that pairs a data source status with the media source it belongs to. Both values are
 * fixed in the constructor and cannot change.
 */
namespace Torrora.Media.Sync
{
	#region Usings

	using System;

	using Torrora.Common.Utilities;

	#endregion


	public class MusicSourceStatusEventArgs : EventArgs
	{
		readonly DataSourceStatus _datasourceStatus;
		readonly MediaSource _source;

		public MusicSourceStatusEventArgs(DataSourceStatus status, MediaSource source)
		{
			_datasourceStatus = status;
			_source = source;
		}

		public MediaSource MediaSource
		{
			get
			{
				return _source;
			}
		}

		public DataSourceStatus DataSourceStatus
		{
			get
			{
				return _datasourceStatus;
			}
		}
	}
}
