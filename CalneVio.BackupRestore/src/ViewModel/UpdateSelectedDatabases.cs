/*
 * Callback type that passes along the current set of selected database strings.
 */
using System.Collections.Generic;

namespace CalneVio.BackupRestore.ViewModel
{
    public delegate void UpdateSelectedDatabases(HashSet<string> selectedSet);
}
