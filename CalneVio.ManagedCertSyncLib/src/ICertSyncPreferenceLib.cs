using System;

namespace CalneVio.CertSync
{
	public unsafe partial class ICertSyncPreferenceLib: IDisposable
	{
		// Pointer to the unmanaged code object
		private unsafe CertSyncPreferenceLib* _certSyncPrefLib;
		#region Original C++ Class Destructor, called by Dispose method
		protected virtual void Dispose (bool Disposing)
		{
			if (Disposing){
				ICertSyncPreferenceLib_DtorVoid();
			}
       }

		private void ICertSyncPreferenceLib_DtorVoid()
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

        // we need to keep a separate instance of this class,
        // as we want to give some update about changes in configuration to filter tab.
        public ICertSyncPreferenceLib()
        {
            UpdateInternalLibPointer();
        }

        //on every cert manager added, we need to update the pointer to certsync pref lib, which we maintain.
        public unsafe void UpdateInternalLibPointer()
        {
            // Copies the static pointer as it is now; a later change to
            // CertSyncManager._certSyncPreferenceLib is not seen until this runs again.
            _certSyncPrefLib = CertSyncManager._certSyncPreferenceLib;
        }
	}
}
