/*
 * Declares COM interop views of OLE interfaces and a Windows Media Player remote-services
 * interface, plus the enums their signatures use. Each interface is IUnknown-based, so the runtime
 * maps its members to vtable slots in declaration order after the three IUnknown methods.
 * Reordering, inserting or removing a member therefore shifts every later slot and breaks calls
 * into the native object. Two declarations share one GUID and differ only in how QueryService
 * hands back its result.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrora.Media.Source.WindowsMedia
{
    #region existing interfaces

    /// <summary>
    /// Shares its GUID with IOleServiceProvider below; here the returned interface pointer is
    /// marshaled into a runtime object.
    /// </summary>
    [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"),
      InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface BadIOleServiceProvider
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        object QueryService(ref Guid guidService, ref Guid riid);
    }

    /// <summary>
    /// QueryService here returns the raw interface pointer as IntPtr, so no runtime wrapper is
    /// created and the reference the pointer carries is left for the caller to release, for example
    /// with Marshal.Release.
    /// </summary>
    [ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"),
      InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface IOleServiceProvider
    {
        IntPtr QueryService(ref Guid guidService, ref Guid riid);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
     ComVisible(true), Guid("00000118-0000-0000-C000-000000000046")]
    public interface IOleClientSite
    {
        void SaveObject();
        [return:MarshalAs(UnmanagedType.Interface)]
        object GetMoniker(uint dwAssign, uint dwWhichMoniker);
        [return:MarshalAs(UnmanagedType.Interface)]
        object GetContainer();
        void ShowObject();
        void OnShowWindow(bool fShow);
        void RequestNewObjectLayout();
    }

    /// <summary>
    /// GetMiscStatus marshals this enum as an unsigned 32-bit value, so the numbers given here are
    /// exactly what the native call receives.
    /// </summary>
    public enum DVASPECT
    {
        Content = 1,
        Thumbnail = 2,
        Icon = 3,
        DocPrint = 4
    }

    /// <summary>
    /// Values are raw HRESULT codes, returned directly by the methods marked PreserveSig.
    /// </summary>
    public enum HResults
    {
        S_OK = 0,
        S_FALSE = 1,
        /// <summary>
        /// 0x80004002 is larger than int.MaxValue, so the unchecked cast keeps the same 32 bits and
        /// yields a negative int. Without it the constant would not compile.
        /// </summary>
        E_NOINTERFACE = unchecked((int)0x80004002),
        E_NOTIMPL = unchecked((int)0x80004001)
    }

    /// <summary>
    /// Members must stay in this order because each one occupies a fixed vtable slot.
    /// </summary>
    [ComImport, Guid("00000112-0000-0000-C000-000000000046"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface IOleObject
    {
        void SetClientSite(IOleClientSite pClientSite);
        [return: MarshalAs(UnmanagedType.Interface)]
        IOleClientSite GetClientSite();
        void SetHostNames(
          [MarshalAs(UnmanagedType.LPWStr)] string szContainerApp,
          [MarshalAs(UnmanagedType.LPWStr)] string szContainerObj);
        void Close(uint dwSaveOption);
        void SetMoniker(uint dwWhichMoniker, object pmk);
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetMoniker(uint dwAssign, uint dwWhichMoniker);
        void InitFromData(object pDataObject, bool fCreation, uint dwReserved);
        object GetClipboardData(uint dwReserved);
        void DoVerb(uint iVerb, uint lpmsg,
                    [MarshalAs(UnmanagedType.Interface)] object pActiveSite,
                    uint lindex, uint hwndParent, uint lprcPosRect);
        [return: MarshalAs(UnmanagedType.Interface)]
        object EnumVerbs();
        void Update();
        /// <summary>
        /// PreserveSig makes the HRESULT the return value instead of turning failure codes into
        /// exceptions, so S_FALSE and error codes both reach the caller as HResults values.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
          HResults IsUpToDate();
        Guid GetUserClassID();
        [return: MarshalAs(UnmanagedType.LPWStr)]
        string GetUserType(uint dwFormOfType);
        void SetExtent(
          uint dwDrawAspect,
          [MarshalAs(UnmanagedType.Interface)] object psizel);
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetExtent(uint dwDrawAspect);
        uint Advise(
         [MarshalAs(UnmanagedType.Interface)] object pAdvSink);
        void Unadvise(uint dwConnection);
        [return: MarshalAs(UnmanagedType.Interface)]
        object EnumAdvise();
        uint GetMiscStatus([MarshalAs(UnmanagedType.U4)] DVASPECT dwAspect);
        void SetColorScheme(
         [MarshalAs(UnmanagedType.Interface)] object pLogpal);
    }
    #endregion existing interfaces

    #region new interfaces

    /// <summary>
    /// Defines additional control services for WMP
    /// </summary>
    [ComImport]
    [Guid("CBB92747-741F-44fe-AB5B-F1A48F3B2A59")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible (true)]
    internal interface IWMPRemoteMediaServices
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        String GetServiceType();
        [return: MarshalAs(UnmanagedType.BStr)]
        String GetApplicationName();
        /// <summary>
        /// With PreserveSig, the out parameters are meaningful only when the returned code is S_OK.
        /// A failing code such as E_NOTIMPL comes back as a value, not an exception.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        HResults GetScriptableObject([MarshalAs(UnmanagedType.BStr)] out String name, [MarshalAs(UnmanagedType.IDispatch)] out Object dispatch);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        HResults GetCustomUIMode([MarshalAs(UnmanagedType.BStr)] out String file);
    }

    #endregion new interfaces
}
