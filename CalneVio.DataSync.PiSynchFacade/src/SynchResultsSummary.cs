using System.Collections.Generic;

namespace CalneVio.DataSync.PiSynchFacade
{
	/// <summary>
	/// Per-category results for records that failed to sync; both dictionaries stay null until a
	/// caller in this assembly sets them.
	/// </summary>
	public class SynchResultsSummary
	{
		/// <summary>
		/// Failed records top level summary
		/// </summary>
		private Dictionary<PiCategory, KeyValuePair<int, int>> failedRecordsTopLevelSummary;
		/// <summary>
		/// Failed records detailed summary
		/// </summary>
		private Dictionary<PiCategory, List<SynchResultsDetails>> failedRecordsDetails;

		/// <summary>
		/// Failed records top level summary
		/// </summary>
		/// <returns> validatedRecordsCount for eachcategory </returns>
		public Dictionary<PiCategory, KeyValuePair<int, int>> FailedRecordsTopLevelSummary
		{
			// Each category maps to a pair of counts held as the key and value of a KeyValuePair.
			get
			{
				return failedRecordsTopLevelSummary;
			}

			internal set
			{
				this.failedRecordsTopLevelSummary = value;
			}
		}

		/// <summary>
		/// Detailed record skipped/failed results information
		/// </summary>
		/// <returns>records details for each category</returns>
		public Dictionary<PiCategory, List<SynchResultsDetails>> FailedRecordsDetails
		{
			get
			{
				return failedRecordsDetails;
			}

			internal set
			{
				this.failedRecordsDetails = value;
			}
		}
	}
}
