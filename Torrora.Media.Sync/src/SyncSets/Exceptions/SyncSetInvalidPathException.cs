/*
 * Exception for sync-set path errors that carries only a message and no other data.
 */
using System;
using Torrora.Common.Filesystem;

namespace Torrora.Media.Sync.SyncSets.Exceptions
{
  public sealed class SyncSetInvalidPathException : Exception
  {
    public SyncSetInvalidPathException(string message)
      : base(message)
    {
    }
  }
}
