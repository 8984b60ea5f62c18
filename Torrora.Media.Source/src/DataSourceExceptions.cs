/*
 * Exception family for data source failures; every type here derives from DataSourceException,
 * which FilesystemDataSource's full load catches so it can report Failed before rethrowing. The
 * base passes a null message along with the inner exception, so each exception carries the default
 * message and keeps its cause as InnerException. DataSourceLoadCancelledException is what
 * AddToActiveLoadTasks throws when the load task group was already cancelled.
 */
using System;

namespace Torrora.Media.Source
{
    public abstract class DataSourceException : Exception
    {
        protected DataSourceException()
            : base()
        {
        }

        protected DataSourceException(Exception e)
            : base(null, e)
        {
        }
    }

    public class DataSourceUnavailableException : DataSourceException
    {
        public DataSourceUnavailableException()
            : base()
        {
        }

        public DataSourceUnavailableException(Exception e)
            : base(e)
        {
        }
    }

    public class DataSourceLoadFailureException : DataSourceException
    {
        public DataSourceLoadFailureException()
            : base()
        {
        }

        public DataSourceLoadFailureException(Exception e)
            : base(e)
        {
        }
    }
    
    public class DataSourceLoadCancelledException : DataSourceException
    {
        public DataSourceLoadCancelledException()
            : base()
        {
        }

        public DataSourceLoadCancelledException(Exception e)
            : base(e)
        {
        }
    }

    /// <summary>
    /// Thrown by LoadDataSource when a library is already present.
    /// </summary>
    public class DataSourceAlreadyLoadedException : DataSourceException
    {
        public DataSourceAlreadyLoadedException()
            : base()
        {
        }
    }

    public class InvalidImageFormatException : DataSourceException
    {
        public InvalidImageFormatException(Exception e)
            : base(e)
        {
        }
    }
}
