using System;
using CalneVio.Services.Logging;
using CalneVio.Services.QNXDevice.HttpControlChannel;

/// <summary>
/// Input stream for one backup category. Read always returns 0 without touching chunk, chunkSize or
/// streamSize.
/// </summary>
public partial class QNXCategoryReader : ITorroraTabletInputStm, IDisposable
{
    private unsafe IBackupQNXCategory* m_backupQNXCategory;
    private ITorroraTabletInputStm progress;
    private ITorroraTabletInputStm validator;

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
        // Runs on both dispose paths, but it currently releases nothing.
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
    
    public virtual int Read(byte[] chunk, ref int chunkSize, ref long streamSize)
    {
        return 0;
    }

    #endregion // Methods
}
