using System;
using System.Runtime.InteropServices;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device;
using log4net;


namespace CalneVio.CertSync
{
    internal unsafe class CertSyncManager : IDisposable
    {
        /// <summary>
        /// Shared by every ICertSyncPreferenceLib, each of which copies it in
        /// UpdateInternalLibPointer.
        /// </summary>
        public static unsafe CertSyncPreferenceLib* _certSyncPreferenceLib = null;
        // pointer to the unmanaged CertSyncServerLib
        public static unsafe CertSyncServerLib* _certSyncServerLib;
        //pointer to unmanaged CertSyncLib
        public static unsafe CertSyncLib* _certSyncLib = null;

        /// <summary>
        /// Copies the string into unmanaged memory that the caller owns and must release with
        /// Marshal.FreeHGlobal. A null input gives a null pointer.
        /// </summary>
        public static unsafe ushort* StringToWchar(string input)
        { // StringToHGlobalUni can return int or pointer, depending on the computer.
            System.IntPtr tempWchar = Marshal.StringToHGlobalUni(input);
            return (ushort*)(tempWchar.ToPointer());
        }

        /// <summary>
        /// Same ownership rule as StringToWchar, but converts to the system ANSI code page, so
        /// characters outside it may be altered.
        /// </summary>
        public static unsafe sbyte* StringToChar(string input)
        {
            // StringToHGlobalAnsi can return int or pointer, depending on the computer.
            System.IntPtr tempChar = Marshal.StringToHGlobalAnsi(input);
            return (sbyte*)(tempChar.ToPointer());
        }
        #region IDisposable implementation
        /// <summary>
        /// Explicitly dispose of the object by calling the Dispose method before garbage collection
        /// </summary>
        /// 
        #region Original C++ Class Destructor, called by Dispose method
        protected virtual void Dispose(bool Disposing)
        {
            if (Disposing)
            {
                CertSyncManager_DtorVoid();
            }
        }

        private void CertSyncManager_DtorVoid()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

    }
}
