namespace Torrora.Media.Sync.SyncControllers
{
  /// <summary>
  /// This interface is used for Autofill. It defines what type of autofill
  /// selection mode we are in and also defines how to
  /// determine whether the capacity has been reached or not.
  /// </summary>
  public interface IAutofillCapacityManager<T> where T : IMediaItem
  {
    AutofillSelectionType AutofillSelectionType { get; }
    /// <summary>
    /// addCurrentItem tells the caller whether the item being tested should still be added once
    /// capacity has been reached.
    /// </summary>
    bool IsCapacityReached( T item, out bool addCurrentItem );
  }
}
