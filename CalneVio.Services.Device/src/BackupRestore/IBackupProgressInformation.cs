using System;
using CalneVio.Services.Common;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Progress information base interface.
	/// </summary>
	public interface IBackupProgressInformation : IProgressInformation
	{
		/// <summary>
		/// Gets the operation type
		/// </summary>
		BackupRestoreOperation Operation {get;}

		/// <summary>
		/// Gets the total percent complete
		/// </summary>
		float TotalProgress {get;}
	}
}
