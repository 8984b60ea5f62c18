using System.Collections.Generic;

namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// The IDatabaseInformationList Interface Definition.
    /// </summary>
    public interface IDatabaseInformationList : IEnumerable<IDatabaseInformation>
    {
        /// <summary>
        /// Determines whether a database with the specified name exists.
        /// </summary>
        /// <param name="databaseName">name of the database to find</param>
        /// <returns>true if exists, false otherwise</returns>
        bool Contains(string databaseName);

        /// <summary>
        /// Gets the database information for the database with the specified name.
        /// </summary>
        /// <param name="databaseName">name of the database</param>
        IDatabaseInformation Database(string databaseName);
    }
}
