using System.Collections.Generic;

namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// The DatabaseFieldContainer Interface Definition.
    /// </summary>
    public interface IDatabaseFieldContainer : IEnumerable<IDatabaseRecordField>
    {
        /// <summary>
        /// Gets all fields.
        /// </summary>
        List<IDatabaseRecordField> Fields { get; }

        /// <summary>
        /// Returns a list of fields whose tag matches the provided value.
        /// If includeMirroredFields is false, will ignore pseudo fields.
        /// </summary>
        /// <param name="filter">the tag</param>
        /// <param name="includeMirroredFields">whether or not to include pseudo fields</param>
        /// <returns>the list of results</returns>
        List<IDatabaseRecordField> FindFields(FieldTag filter, bool includeMirroredFields);

        /// <summary>
        /// Finds the first field whose tag matches the provided value.
        /// If includeMirroredFields is false, will ignore pseudo fields.
        /// </summary>
        /// <param name="tag">the tag, if &lt; 0 will match any tag</param>
        /// <param name="includeMirroredField">whether or not to include pseudo fields</param>
        /// <returns>the field, or null if not found</returns>
        IDatabaseRecordField FindField(FieldTag tag, bool includeMirroredField);

        /// <summary>
        /// Adds a field to <see cref="IDatabaseFieldContainer.Fields" />.
        /// </summary>
        /// <param name="tag">the tag of the field to add to the database field</param>
        /// <param name="data">the data of the field to add to the database field</param>
        /// <returns>the new field</returns>
        IDatabaseRecordField AddField(FieldTag tag, byte[] data);

        /// <summary>
        /// Adds a field to <see cref="IDatabaseFieldContainer.Fields" /> if it is not a pseudoField.
        /// </summary>
        /// <param name="input">the field to add to the database field</param>
        /// <returns>the added field, or the existing field if already present</returns>
        /// <exception cref="ArgumentNullException">thrown if input is null</exception>
        /// <exception cref="ArgumentException">thrown if input is a pseudoField</exception>
        IDatabaseRecordField AddFieldCopy(IDatabaseRecordField input);

        /// <summary>
        /// Removes a field from <see cref="IDatabaseFieldContainer.Fields" />.
        /// </summary>
        /// <param name="input">the field to remove from the database field</param>
        /// <returns>whether or not the removal was successful</returns>
        bool RemoveField(IDatabaseRecordField input);

        /// <summary>
        /// Removes all of the Database Fields in <see cref="IDatabaseFieldContainer.Fields" />.
        /// </summary>
        void Clear();
    }
}
