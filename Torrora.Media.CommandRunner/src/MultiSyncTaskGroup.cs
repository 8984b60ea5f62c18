/*
 * Bundles the four MultiSyncTask steps of one sync with a settable progress tally. The steps are
 * created together in the constructor and cannot be replaced afterward, because their setters are
 * private.
 */
namespace Torrora.Media.CommandRunner
{
    /// <summary>
    /// A grouping of tasks to perform during a Sync in a specific order
    /// </summary>
    public class MultiSyncTaskGroup
    {
        /// <summary>
        /// Each step is named from the group's name, so the name "X" gives "X_Prepare",
        /// "X_Removals", "X_Transfers" and "X_Finalize".
        /// </summary>
        public MultiSyncTaskGroup(string name)
        {

            Prepare = new MultiSyncTask(string.Format("{0}_Prepare", name));
            Remove = new MultiSyncTask(string.Format("{0}_Removals", name));
            Transfer = new MultiSyncTask(string.Format("{0}_Transfers", name));
            Finalize = new MultiSyncTask(string.Format("{0}_Finalize", name));
        }

        public MultiSyncTask Prepare { get; private set; }
        public MultiSyncTask Remove { get; private set; }
        public MultiSyncTask Transfer { get; private set; }
        public MultiSyncTask Finalize { get; private set; }

        public int ProgressTallyForGroup
        {
            get;
            set;
        }
    }
}
