using System;
using CalneVio.Services.Device;
using System.Windows;

namespace CalneVio.CertSync
{
    public unsafe partial class ICertSyncLib : IDisposable
    {
        // Pointer to the unmanaged code object
        private unsafe CertSyncLib* _certSyncLib;
        // Stores the failed ICertificate given out to Cert Details page.
        private ICertificate[] managedFailedCertificates;
        private unsafe INativeLogger* m_nativeLogger;

        #region Original C++ Class Destructor, called by Dispose method
        protected virtual void Dispose(bool Disposing)
        {
            if (Disposing)
            {
                ICertSyncLib_DtorVoid();
            }
        }

        /// <summary>
        /// Deletes the native logger and nulls the field, so a second Dispose skips the delete.
        /// </summary>
        private unsafe void ICertSyncLib_DtorVoid()
        {
            if (m_nativeLogger != null)
            {
                Module1.delete(m_nativeLogger ); 
                m_nativeLogger = null;
            }
        }

        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Explicitly dispose of the object by calling the Dispose method before garbage collection
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Returns the array itself, not a copy, so callers share it with this object.
        /// </summary>
        public ICertificate[] GetFailedCertificates()
        {
            return managedFailedCertificates;
        }

        public void UpdateStatusForAllCertificates()
        {

        }
    }
}
