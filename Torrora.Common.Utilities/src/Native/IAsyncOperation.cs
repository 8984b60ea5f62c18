/*
 * Managed declaration of a COM interface, identified by its GUID, that derives only from IUnknown;
 * callers reach it by casting a COM object that implements it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Torrora.Common.Utilities.Attributes;

namespace Torrora.Common.Utilities.Native
{
    [ComImport]
    [Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncOperation
    {
        /// <summary>
        /// Method order must match the native vtable, because COM calls methods by slot position.
        /// </summary>
        void SetAsyncMode([In] int fDoOpAsync);

        void GetAsyncMode(out int pfIsOpAsync);

        void StartOperation([In] IBindCtx pbcReserved);

        void InOperation(out int pfInAsyncOp);

        void EndOperation([In] int hResult, [In] IBindCtx pbcReserved, [In] uint dwEffects);
    }
}
