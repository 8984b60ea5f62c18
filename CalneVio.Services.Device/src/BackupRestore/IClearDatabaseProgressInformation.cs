using CalneVio.Services.Common;

namespace CalneVio.Services.Device.BackupRestore
{
	/// <summary>
	/// Progress reported while a database is cleared.
	/// </summary>
	public interface IClearDatabaseProgressInformation : IProgressInformation
    {
        /// <summary>
        /// Gets the database name
        /// </summary>
        string DatabaseName { get; }
    }
}
