using System;

namespace iAnywhere.SyncApi
{
    /// <summary>
    /// Event data for progress bar updates.
    /// </summary>
    /// <remarks>
    /// Event data for progress bar updates.
    /// </remarks>
    public class ProgressBarEventArgs : EventArgs
    {

        /// <summary>
        /// The _total units
        /// </summary>
        /// <remarks>
        /// The _total units
        /// </remarks>
        private int _totalUnits = 0;
        /// <summary>
        /// The _completed units
        /// </summary>
        /// <remarks>
        /// The _completed units
        /// </remarks>
        private int _completedUnits = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressBarEventArgs">ProgressBarEventArgs</see> class.
        /// </summary>
        /// <param name="totalUnits">The total units.</param>
        /// <param name="completedUnits">The completed units.</param>
        /// <remarks>
        /// Initializes a new instance of the <see cref="ProgressBarEventArgs">ProgressBarEventArgs</see> class.
        /// </remarks>
        internal ProgressBarEventArgs(int totalUnits, int completedUnits)
        {
            // The values are stored as given, with no check that completedUnits is within 0 to
            // totalUnits. Consumers computing a percentage must handle totalUnits of zero.
            _totalUnits = totalUnits;
            _completedUnits = completedUnits;
        }
        /// <summary>
        /// Gets the completed units.
        /// </summary>
        /// <value>The completed units.</value>
        /// <remarks>
        /// Gets the completed units.
        /// </remarks>
        public int CompletedUnits
        {
            get
            {
                return _completedUnits;
            }
        }
        /// <summary>
        /// Gets the total units.
        /// </summary>
        /// <value>The total units.</value>
        /// <remarks>
        /// Gets the total units.
        /// </remarks>
        public int TotalUnits
        {
            get
            {
                return _totalUnits;
            }
        }
    }
}
