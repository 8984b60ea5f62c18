namespace Torrora.Common.Utilities
{
    /// <summary>
    /// Lets at most one caller run and one more wait; a third caller is refused until the running
    /// one ends.
    /// </summary>
    public class AllowFirstAndLastThread
    {
        private object _firstAndLastOnlyLock = new object();
        private bool _anUpdateIsInProgress;
        private bool _anUpdateIsAlreadyWaiting;

        /// <summary>
        /// When this returns true, the caller must call EndFilter afterwards, or the slot stays
        /// taken.
        /// </summary>
        public bool BeginFilter()
        {
            lock (_firstAndLastOnlyLock)
            {
                return UpdateStateOfThreadsOnEnter();
            }
        }

        public void EndFilter()
        {
            lock (_firstAndLastOnlyLock)
            {
                UpdateStateOfThreadsOnComplete();
            }
        }

        private bool UpdateStateOfThreadsOnEnter()
        {
            if (_anUpdateIsInProgress)
            {
                //this should be forbidden. Too many threads are entering this routine
                if (_anUpdateIsAlreadyWaiting)
                {
                    // Refuses this call, because the single waiting slot is already taken.
                    return false;
                }
                _anUpdateIsAlreadyWaiting = true;
            }
            else
            {
                _anUpdateIsInProgress = true;
            }
            return true;
        }

        private void UpdateStateOfThreadsOnComplete()
        {
            //if there is a thread waiting for our last update, get in line
            if (_anUpdateIsAlreadyWaiting)
            {
                // Hands the in-progress slot to the waiting caller, so the last request still
                // runs.
                _anUpdateIsAlreadyWaiting = false;
                //the flag _anUpdateIsInProgress stays true
            }
            else
            {
                _anUpdateIsInProgress = false;
            }
        }
    }
}
