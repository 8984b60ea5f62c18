using System;

namespace CalneVio.Services.Device.DatabaseAPI
{
    /// <summary>
    /// The IDatabaseRecordField Interface Definition.
    /// </summary>
    public interface IDatabaseRecordField
    {
        /// <summary>
        /// Gets the data in the field.
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// Gets the length of the data in the field.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Gets the field tag.
        /// </summary>
        FieldTag Tag { get; }

        /// <summary>
        /// Sets the data and tag.
        /// </summary>
        /// <param name="tag">the tag to set the database item to</param>
        /// <param name="data">the data to set the database record Item to</param>
        /// <exception cref="ArgumentException">thrown if input tag is a pseudo tag <seealso cref="DatabaseFieldIDs.IsValidPseudoDatabaseField"/></exception>
        /// <exception cref="ArgumentNullException">thrown if input data is null</exception>
        void SetData(FieldTag tag, byte[] data);

        /// <summary>
        /// Resets the field to default settings.
        /// </summary>
        void Clear();
    }
}
