/*
 * Keeps a pointer to an unmanaged SyncAction and follows the standard Dispose pattern, whose
 * teardown helper is empty.
 */
using System;


namespace CalneVio.CertSync
{

	public unsafe partial class ISyncAction: IDisposable
	{
		private unsafe SyncAction* _syncAction;

		#region Original C++ Class Constructor
		/// <summary>
		/// Either branch leaves the field equal to the argument, so a null pointer is stored as
		/// null.
		/// </summary>
		public unsafe ISyncAction (SyncAction* syncAction)
        {
            if (syncAction!= null)
            {
                _syncAction = syncAction;
            }
            else
            {
                _syncAction = null;
            }
        }
		
		#endregion
		
		#region Original C++ Class Destructor, called by Dispose method
		/// <summary>
		/// The empty helper runs only when this is called with true, as Dispose() does.
		/// </summary>
		protected virtual void Dispose (bool Disposing)
		{
			if (Disposing){
				ISyncAction_DtorVoid();
			}
       }

		private void ISyncAction_DtorVoid()
		{
		}
		#endregion
		
		#region IDisposable implementation
		/// <summary>
  		/// Explicitly dispose of the object by calling the Dispose method before garbage collection
		/// </summary>
        public void Dispose ()
    	{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
