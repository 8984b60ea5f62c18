using System.Linq;

namespace CalneVio.BackupRestore.ViewModel
{
    /// <summary>
    /// Event handler for updating view contexts from a file update change.
    /// </summary>
    public delegate void UpdateFileSelected();
}
