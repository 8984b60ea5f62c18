using System;

namespace Torrora.Media.Sync.SyncSets.Exceptions
{
	/// <summary>
	/// This exception is used internally if the sync set passed in throws an Exception
	/// </summary>
	public sealed class SyncSetInvalidStateException : Exception
	{
		/// <summary>
		/// Only a message is kept; the inner exception that caused it is not attached.
		/// </summary>
		public SyncSetInvalidStateException(string message) : base(message)
		{
		}
	}
}
