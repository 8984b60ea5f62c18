/*
 * Declares reading and writing a single data set, either directly or as a deferred command, at the
 * location given by ConnectionString.
 */
using Torrora.Media.Transport.Commands;

namespace Torrora.Media.DataAccess
{
    public interface IInfoAdapter : System.IDisposable
    {
        DataSetInfo Read();
        void Write(DataSetInfo dataSet);
        DataCommand GetDeferredWrite(DataSetInfo dataSet);
        string ConnectionString { get; set; }
    }
}
