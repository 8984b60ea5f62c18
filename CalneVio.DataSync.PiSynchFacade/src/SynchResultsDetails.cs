using System.Collections.Generic;

namespace CalneVio.DataSync.PiSynchFacade
{
	/// <summary>
	/// Describes one skipped or failed record; the constructor gives every member a non-null
	/// default.
	/// </summary>
	public class SynchResultsDetails
	{
		/// <summary>
		/// User friendly record name
		/// </summary>
		private string _recordFriendlyName;
		private Dictionary<string, string> _fieldNameAndValue;
		private Endpoint _location;

		/// <summary>
		/// Error reason for skipping record
		/// </summary>
		private string _recordSkipReason;

		/// <summary>
		/// Error solution that could help in the skipped record
		/// </summary>
		private string _recordSkipSolution;

		/// <summary>
		/// User friendly record name
		/// </summary>
		public string RecordFriendlyName
		{
			get
			{
				return _recordFriendlyName;
			}

			internal set
			{
				this._recordFriendlyName = value;
			}
		}

		public Dictionary<string, string> FieldNameAndValue
		{
			get
			{
				return _fieldNameAndValue;
			}

			internal set
			{
				_fieldNameAndValue = value;
			}
		}

		public Endpoint Location
		{
			get
			{
				return _location;
			}

			internal set
			{
				_location = value;
			}
		}
		
		/// <summary>
		/// Error reason for skipping record
		/// </summary>
		public string RecordSkipReason
		{
			get
			{
				return _recordSkipReason;
			}

			internal set
			{
				this._recordSkipReason = value;
			}
		}

		/// <summary>
		/// Error solution that could help in the skipped record
		/// </summary>
		public string RecordSkipSolution
		{
			get
			{
				return _recordSkipSolution;
			}

			internal set
			{
				this._recordSkipSolution = value;
			}
		}

		public SynchResultsDetails()
		{
			this._recordFriendlyName = string.Empty;
			this._recordSkipReason = string.Empty;
			this._recordSkipSolution =  string.Empty;
			this._fieldNameAndValue = new Dictionary<string, string>();
			// A record with no location set reports the handheld side.
			this._location = Endpoint.GallaVia;
		}
	}
}
