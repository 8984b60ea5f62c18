/*
 * Tells autofill whether to work on selected or non-selected items.
 */
namespace Torrora.Media.Sync.SyncControllers
{
  public enum AutofillSelectionType
  {
    AutofillSelectedItems,
    AutofillNonSelectedItems
  }
}
