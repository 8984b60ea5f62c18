/*
 * Autofill filter: Initialize takes the candidate collection, and IsAcceptable accepts or rejects
 * one item.
 */
using System.Collections.Generic;

namespace Torrora.Media.Sync.SyncControllers
{
  public interface IAutofillChooser<T> where T : IMediaItem
  {
    void Initialize( ICollection<T> autofillCandidateList );
    bool IsAcceptable( T item );
  }
}
