/*
 * Picks the owner for new dialogs: the first active window owned by the main window, or otherwise
 * the main window itself.
 */
using System.Windows;

namespace CalneVio.DataSync.Organizer.Model
{
    class SyncWindowUtility
    {
        //Current window- The active window
        internal static Window GetActiveWindow()
        {
            foreach (Window activeWin in Application.Current.MainWindow.OwnedWindows)
            {
                if (activeWin.IsActive)
                {
                    return activeWin;
                }
            }
            return Application.Current.MainWindow;
        }
    }
}
