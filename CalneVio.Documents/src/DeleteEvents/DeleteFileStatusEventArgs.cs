namespace CalneVio.Documents.DeleteEvents
{
    using System;

    /// <summary>
    /// This file defines the delete event args used to communicate the progress of deleting a file.
    /// </summary>
    public class DeleteFileStatusEventArgs : EventArgs
    {
        /// <summary>
        /// A value containing the operation in progress. By default, the operation has no meaning in this context, and is not used.
        /// </summary>
        public Operation CurrentOperation = Operation.None;

        /// <summary>
        /// Backing field for FileName; a null value here is read back as an empty string.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Gets or sets the amount of progress that has been made.
        /// </summary>
        public int CurrentProgressIncrement { get; set; }

        /// <summary>
        /// Gets or sets the total number of progress ticks that are needed for this event's operation.
        /// </summary>
        public int TotalProgressTicks { get; set; }

        /// <summary>
        /// Gets or sets the filename of the file being deleted.
        /// </summary>
        public string FileName 
        {
            get
            {
                if (_fileName == null)
                {
                    return string.Empty;
                }
                else
                {
                    return _fileName;
                }
            }

            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Defines the possible operations.
        /// </summary>
        public enum Operation
        {
            /// <summary>
            /// Deleting operation in progress
            /// </summary>
            Deleting = 0,

            /// <summary>
            /// None. No operation is currently being performed.
            /// </summary>
            None,
        }
    }
}
