using System;


using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device.AppLoader
{
	/// <summary>
	/// A simple UpdateResult implementation.
	/// </summary>
	internal partial class UpdateResult: IUpdateResult
	{
		/// <summary>
		/// The error message.
		/// </summary>
		protected String				m_ErrorMessage;
		/// <summary>
		/// The warning message.
		/// </summary>
		protected String				m_WarningMessage;
		/// <summary>
		/// The result text of the update, returned unchanged by Result.
		/// </summary>
		protected String				m_Result;


		#region IUpdateResult Members
		public virtual String ErrorMessage
		{
			get { return m_ErrorMessage; }
		}

		public virtual String WarningMessage
		{
			get { return m_WarningMessage; }
		}

		public virtual String Result
		{
			get { return m_Result; }
		}
		#endregion
	}
}
