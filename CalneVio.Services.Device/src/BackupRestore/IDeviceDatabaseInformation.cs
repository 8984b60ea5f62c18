namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Provides summary information about a database contained on a device.
	/// </summary>
	public interface IDeviceDatabaseInformation : IDatabaseInformation
	{
		/// <summary>
		/// True when the database cannot be written.
		/// </summary>
		bool ReadOnly { get; }
	}
}
