using System;


// ReSharper disable once CheckNamespace
namespace Torrora.Media.DataAccess
{
    /// <summary>
    /// This exception can be throw at any point during the DataAccess that could not be associated with a specific 
    /// operation or consumer of DataAccess. I.E. committing failed, so throw new DataAccessException("Commit failed",innerException);
    /// </summary>
    public class DataAccessException : Exception
    {
        /// <summary>
        /// The inner exception is held here rather than passed to the base constructor, so
        /// Exception.InnerException stays null.
        /// </summary>
        private readonly Exception _ex;

        public DataAccessException(string message, Exception ex) : base(message)
        {
            _ex = ex;
        }

        public Exception OriginalException
        {
            get { return _ex; }
        }
    }
}
