/*
 * Declares the managed view of a COM callback that a component uses to ask the UI to show a
 * dialog, show a message box or run an assembly interaction. Each call sends one info object as a
 * COM interface pointer and gets its integer results back through out parameters. The interface
 * fixes the call shape. FireMessageToUIClass is the coclass whose extern methods the runtime
 * forwards to the COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorriRix
{
    /// <summary>
    /// Without an InterfaceType attribute the interface is treated as dual, so the order of these
    /// three declarations fixes their vtable slots and the DispIds fix their late-bound
    /// identifiers; changing either would call the wrong native member.
    /// </summary>
    [ComImport, TypeLibType((short) 0x1040), Guid("F73869E8-920B-4ACF-A4DE-C89A8190BFC1")]
    public interface IFireMessageToUI
    {
        [DispId(1)]
        void FireShowDialog([In, MarshalAs(UnmanagedType.Interface)] XCPCSyncDialogInfo pDlgInfo, out int pRetval, out int pOutputOne);
        [DispId(2)]
        void FireShowMessageBox([In, MarshalAs(UnmanagedType.Interface)] XCPCSyncMsgInfo pMsgInfo, out int pRetval, out int pCheckBoxValue);
        [DispId(3)]
        void FireInvokeAssemblyInteraction([In, MarshalAs(UnmanagedType.Interface)] XCPCSyncInvokeAssemblyInteractionInfo pInvokeAssemblyInteractionInfo, out int pRetval);
    }

    [Guid("F612CD24-ED87-4926-ACD3-1A854DF83F45"), ClassInterface(ClassInterfaceType.None), ComImport]
    public class FireMessageToUIClass : IFireMessageToUI, FireMessageToUI
    {
        // Methods
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void FireShowDialog([In, MarshalAs(UnmanagedType.Interface)] XCPCSyncDialogInfo pDlgInfo, out int pRetval, out int pOutputOne);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        public virtual extern void FireShowMessageBox([In, MarshalAs(UnmanagedType.Interface)] XCPCSyncMsgInfo pMsgInfo, out int pRetval, out int pCheckBoxValue);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        public virtual extern void FireInvokeAssemblyInteraction([In, MarshalAs(UnmanagedType.Interface)] XCPCSyncInvokeAssemblyInteractionInfo pInvokeAssemblyInteractionInfo, out int pRetval);
    }
}
