/*
 * Receives event callbacks from the COM connection point and forwards each one to a stored
 * delegate. The event provider creates one helper per added handler, sets one delegate field and
 * m_dwCookie, and passes the helper to Advise. To remove a handler, it finds the helper by
 * delegate equality and calls Unadvise with that helper's cookie. A callback whose delegate field
 * is null does nothing, so a helper advised for one event ignores all the others.
 */
using System;
using System.Runtime.InteropServices;

namespace NorriRix
{
    /// <summary>
    /// Implements _IRXCPCSyncEvents so it can be passed to IConnectionPoint.Advise;
    /// ClassInterfaceType.None keeps COM callers on that interface alone.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IRXCPCSyncEvents_SinkHelper
        : _IRXCPCSyncEvents
    {
        /// <summary>
        /// Delegate for OnShowMsg event
        /// </summary>
		public _IRXCPCSyncEvents_OnShowMsgEventHandler m_OnShowMsgDelegate;

        /// <summary>
        /// Delegate for OnShowDialog event
        /// </summary>
		public _IRXCPCSyncEvents_OnShowDialogEventHandler m_OnShowDialogDelegate;

        /// <summary>
        /// Delegate for OnShowStatusWnd event
        /// </summary>
		public _IRXCPCSyncEvents_OnShowStatusWndEventHandler m_OnShowStatusWndDelegate;

        /// <summary>
        /// Delegate for OnHideStatusWnd event
        /// </summary>
		public _IRXCPCSyncEvents_OnHideStatusWndEventHandler m_OnHideStatusWndDelegate;

        /// <summary>
        /// Delegate for OnUpdateStatusWnd event
        /// </summary>
		public _IRXCPCSyncEvents_OnUpdateStatusWndEventHandler m_OnUpdateStatusWndDelegate;

        /// <summary>
        /// Delegate for OnDestroyStatusWnd event
        /// </summary>
		public _IRXCPCSyncEvents_OnDestroyStatusWndEventHandler m_OnDestroyStatusWndDelegate;

        /// <summary>
        /// Delegate for OnSyncEngineStatusChanged event
        /// </summary>
		public _IRXCPCSyncEvents_OnSyncEngineStatusChangedEventHandler m_OnSyncEngineStatusChangedDelegate;

        /// <summary>
        /// Delegate for OnInvokeAssemblyInteraction event
        /// </summary>
		public _IRXCPCSyncEvents_OnInvokeAssemblyInteractionEventHandler m_OnInvokeAssemblyInteractionDelegate;

		    /// <summary>
        /// Cookie to the event attachment
        /// </summary>
        public int m_dwCookie;

		public void OnShowMsg(XCPCSyncMsgInfo pMsgInfo,ref int pnReturn,ref int pnButtons)
        {
            // The null check is needed because every helper receives all eight callbacks but holds
            // only one delegate, and the provider sets that delegate only after Advise has
            // returned.
            if (m_OnShowMsgDelegate != null)
            {
				// pnReturn and pnButtons are passed by reference, so values the handler writes go
				// back to the event source; with no handler they return unchanged.
				m_OnShowMsgDelegate(pMsgInfo,ref pnReturn,ref pnButtons);
            }
        }

		public void OnShowDialog(XCPCSyncDialogInfo pDialogInfo,ref int pnParam,ref int pnReturn)
        {
            if (m_OnShowDialogDelegate != null)
            {
				// The handler can rewrite both pnParam and pnReturn, and the source sees the new
				// values after the call.
				m_OnShowDialogDelegate(pDialogInfo,ref pnParam,ref pnReturn);
            }
        }

		public void OnShowStatusWnd(IRStatusWndInfo pStatusWndInfo)
        {
            if (m_OnShowStatusWndDelegate != null)
            {
                m_OnShowStatusWndDelegate((IRStatusWndInfo)(pStatusWndInfo));
            }
        }

		public void OnHideStatusWnd(IRStatusWndInfo pStatusWndInfo)
        {
            if (m_OnHideStatusWndDelegate != null)
            {
                m_OnHideStatusWndDelegate((IRStatusWndInfo)(pStatusWndInfo));
            }
        }

		public void OnUpdateStatusWnd(IRStatusWndInfo pStatusWndInfo)
        {
            if (m_OnUpdateStatusWndDelegate != null)
            {
                m_OnUpdateStatusWndDelegate((IRStatusWndInfo)(pStatusWndInfo));
            }
        }

		public void OnDestroyStatusWnd()
        {
            if (m_OnDestroyStatusWndDelegate != null)
            {
                m_OnDestroyStatusWndDelegate();
            }
        }

		public void OnSyncEngineStatusChanged(int nNewState)
        {
            if (m_OnSyncEngineStatusChangedDelegate != null)
            {
				m_OnSyncEngineStatusChangedDelegate(nNewState);
            }
        }

		public void OnInvokeAssemblyInteraction(XCPCSyncInvokeAssemblyInteractionInfo pInteractionInfo,ref int pnReturn)
        {
            if (m_OnInvokeAssemblyInteractionDelegate != null)
            {
				// pnReturn carries the handler's answer back to the source; if no delegate is set,
				// the caller's value is left as it was.
				m_OnInvokeAssemblyInteractionDelegate(pInteractionInfo,ref pnReturn);
            }
        }


        /// <summary>
        /// Default ctor
        /// </summary>
        internal _IRXCPCSyncEvents_SinkHelper()
        {
            // The provider overwrites this zero with the cookie from Advise; remove_ later passes
            // it to Unadvise to detach this helper.
            m_dwCookie = 0;
			m_OnShowMsgDelegate = null;
			m_OnShowDialogDelegate = null;
			m_OnShowStatusWndDelegate = null;
			m_OnHideStatusWndDelegate = null;
			m_OnUpdateStatusWndDelegate = null;
			m_OnDestroyStatusWndDelegate = null;
			m_OnSyncEngineStatusChangedDelegate = null;
			m_OnInvokeAssemblyInteractionDelegate = null;
        }



    }
}
