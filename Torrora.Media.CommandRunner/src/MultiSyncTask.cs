using System.Collections.Generic;
using System.Linq;
using Torrora.Application.Logging;
using CalneVio.Services.Tasks;

namespace Torrora.Media.CommandRunner
{

    /// <summary>
    /// A stage of a sync whose readiness depends on caller-supplied checks, carrying the size delta
    /// and result for that stage.
    /// </summary>
    public class MultiSyncTask : Task
    {
        private IList<IsDependancyMetDelegate> DependancyList
        {
            get;
            set;
        }

        public MultiSyncTask(string name)
            : base(name, LogManager.Logger)
        {
            this.DependancyList = new List<IsDependancyMetDelegate>();
        }

        /// <summary>
        /// SizeDelta is the approximate size difference between the source MediaDevice and the target MediaDevice.
        /// We only need to know that the fields are the same... sign isn't relevant, nor is an accurate integral value.
        /// </summary>
        public long SizeDelta { get; set; }

        public SyncResult Result { get; set; }

        /// <summary>
        /// Chain together two tasks such that one depends on the success of the other.
        /// the Dependant task could be either a Prepare, Remove, Transfer, or Finalize
        /// </summary>
        public void DependsOn(IsDependancyMetDelegate dependancyDelegate)
        {
            // Checks are kept in order of addition and duplicates are allowed; each one runs on
            // every AreDependanciesMet call.
            this.DependancyList.Add(dependancyDelegate);
        }

        public bool AreDependanciesMet()
        {
            // All stops at the first false check; with no checks added the task counts as ready.
            return this.DependancyList.All(dependancy => dependancy.Invoke() == true);
        }
    }
}
