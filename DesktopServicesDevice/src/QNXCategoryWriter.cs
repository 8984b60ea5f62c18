using System;
using CalneVio.Services.Logging;
using CalneVio.Services.QNXDevice.HttpControlChannel;

/// <summary>
/// Output stream for one backup category. Write always returns false, and the pointer and inner
/// stream fields are never set by the code here.
/// </summary>
public partial class QNXCategoryWriter : ITorroraTabletOutputStm, IDisposable
{
    private unsafe IBackupQNXCategory* m_backupQNXCategory;
    private ITorroraTabletOutputStm progress;
    private ITorroraTabletOutputStm validator;
    private ITorroraTabletOutputStm fileAllocator;

    # region Construction and Destruction

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // must be called on the explicit Dispose() call or on a class that has
            // instantiated and doesn't need the Finalizer.
        }
        else
        {
            // we can still dispose for cleanup, but the Finalizer has already been executed,
            // and the call is no longer on the Dispose() or Dispose(true) calls, so treat it special
        }
        // Runs on both the explicit path and the finalizer path, but it currently releases
        // nothing.
        DisposeUnmanagedResources();
    }

    public void Dispose()
    {
        // the Dispose is called explicitly (via interface), so flush resources.
        Dispose(true);
        // call the GC to free the resources. As the explicit call to Dispose should have been done,
        // this class should not have run the Finalizer to mark it for GC collection on next pass.
        // This means save the run of garbage collection and object removal from the Finalizer queue,
        // which is an expensive operation.
        GC.SuppressFinalize( this );
    }        
    # endregion // Construction and Destruction

    # region Methods

    private void DisposeUnmanagedResources()
    {
        
    }
    
    public virtual bool Write(byte[] chunk, int chunkSize, long streamSize)
    {
        return false;
    }

    #endregion // Methods
}
