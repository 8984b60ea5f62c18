using System;

using System.Runtime.InteropServices;

using CalneVio.Services.Device.SoftwareLoading;

namespace CalneVio.Services.Device.AppLoader
{
	/// <summary>
	/// A simple ValidationResult implementation.
	/// </summary>
	internal partial class ValidationResult: IValidationResult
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
		/// The action summary. Empty if the error message is not empty.
		/// </summary>
		protected String				m_ActionSummary;
		/// <summary>
		/// Indicates if the device has enough memory for the load.
		/// </summary>
		protected Boolean				m_EnoughMemory;
		/// <summary>
		/// Indicates if the operation requires an erase of the devices file system. Existing apps are erased by request.
		/// </summary>
		protected Boolean				m_EraseFileSystemRequired;
		/// <summary>
		/// Indicates if the operation recommends  an erase of the devices file system. Existing apps are erased by request.
		/// </summary>
		protected Boolean				m_EraseFileSystemRecommended;
		/// <summary>
		/// Determines if the device FileSystem should be erased, based on requirements and recommendation.
		/// </summary>
		protected Boolean				m_EraseFileSystem;
		/// <summary>
		/// Indicates if the load cannot proceed without erasing Apps.
		/// </summary>
		protected Boolean				m_EraseAppsRequired;
		/// <summary>
		/// Indicates if it is recommended that the existing Apps be erased.
		/// </summary>
		protected Boolean				m_EraseAppsRecommended;
		/// <summary>
		/// Indicates if the operation should erase the existing Apps on the device, based on requirements and recommendation.
		/// </summary>
		protected Boolean				m_EraseApps;
		/// <summary>
		/// Indicates if Backup of the existing data is recommended.
		/// </summary>
		protected Boolean				m_BackupRecommended;
		/// <summary>
		/// Indicates if PIM data backup is recommended.
		/// </summary>
		protected Boolean				m_BackupData;
		/// <summary>
		/// Indicates if Email backup is recommended.
		/// </summary>
		protected Boolean				m_BackupEmails;
		/// <summary>
		/// Indicates if encryption key backup is recommended.
		/// </summary>
		protected Boolean				m_BackupEncryption;
		/// <summary>
		/// The collection of error codes.
		/// </summary>
		protected ValidationError[]		m_ErrorCodes;


		#region IValidationResult Members
		public virtual String ErrorMessage
		{
			get { return m_ErrorMessage; }
		}

		public virtual String WarningMessage
		{
			get { return m_WarningMessage; }
		}

		public virtual String ActionSummary
		{
			get { return m_ActionSummary; }
		}

		public virtual Boolean EnoughMemory
		{
			// U1 marshals the Boolean as a single byte (0 or 1) instead of the four-byte Win32
			// BOOL. Every Boolean getter in this class uses the same rule, so all of them must
			// keep it for callers across the interop boundary to read them the same way.
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_EnoughMemory; }
		}

		public virtual Boolean EraseFileSystemRequired
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_EraseFileSystemRequired; }
		}

		public virtual Boolean EraseFileSystemRecommended
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_EraseFileSystemRecommended; }
		}

		/// <summary>
		/// EraseFileSystem is the decided action, while EraseFileSystemRequired and
		/// EraseFileSystemRecommended are reported alongside it. Reading only the decision does not
		/// show whether the erase was mandatory.
		/// </summary>
		public virtual Boolean EraseFileSystem
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_EraseFileSystem; }
		}

		public virtual Boolean EraseAppsRequired
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_EraseAppsRequired; }
		}

		public virtual Boolean EraseAppsRecommended
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_EraseAppsRecommended; }
		}

		/// <summary>
		/// EraseApps is the decided action, reported apart from EraseAppsRequired and
		/// EraseAppsRecommended in the same way as the file system flags.
		/// </summary>
		public virtual Boolean EraseApps
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_EraseApps; }
		}

		public virtual Boolean BackupRecommended
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_BackupRecommended; }
		}

		public virtual Boolean BackupData
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_BackupData; }
		}

		public virtual Boolean BackupEmails
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_BackupEmails; }
		}

		public virtual Boolean BackupEncryption
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_BackupEncryption; }
		}

		/// <summary>
		/// ErrorCodes hands out the field array itself, so changes a caller makes to its elements
		/// are seen by every later reader of this result.
		/// </summary>
		public virtual ValidationError[] ErrorCodes
		{
			get { return m_ErrorCodes; }
		}
		#endregion
	}
}
