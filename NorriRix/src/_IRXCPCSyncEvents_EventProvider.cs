using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace NorriRix
{
    internal sealed partial class _IRXCPCSyncEvents_EventProvider 
        : _IRXCPCSyncEvents_Event,
            IDisposable
    {
        //reference to the connection point container for binding and unbinding delegates
        private IConnectionPointContainer m_ConnectionPointContainer;
        //stock of all event sink helpers
        private ArrayList m_aEventSinkHelpers;
        //connection point associated with this object sinking
        //corresponds to the _IRXCPCSyncEvents interface corresponding to this COM class
		private IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Binds the connection point lazily. Each add calls this when no connection point is held:
		/// before the first subscription, and again after the last removal released it. It also
		/// creates a fresh helper list, because that removal set the list to null.
		/// </summary>
		private void Init()
		{
			IConnectionPoint tmpConnectionPoint=null;
			// Interface id of the outgoing event interface. It must match what the source exposes,
			// or FindConnectionPoint fails and no subscription can be made.
			Guid tmpIID = new Guid(new byte[] { 0x8d, 0x49, 0x7d, 0xfa, 0xda, 0x34, 0xab, 0x48, 0xa8, 0xcb,0xba, 0x19, 0xa7, 0x9a, 0xc, 0x93 });
			m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID,out tmpConnectionPoint);
			m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
			m_aEventSinkHelpers = new ArrayList();
		}


            /// <summary>
		/// Attachee au delegue 'OnShowMsg'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnShowMsg(_IRXCPCSyncEvents_OnShowMsgEventHandler value)
		{
            // All add and remove methods lock the same object because every event shares one
            // connection point and one helper list.
            lock (this)
            {
                // Null before the first subscription of any event, or after the last helper of any
                // event was removed.
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				// Every add advises a new helper and gets its own cookie. Adding the same delegate
				// twice creates two helpers, and each remove call takes away only one of them. If
				// Advise throws, the helper is never listed.
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnShowMsgDelegate=value;
				// The list keeps the helper reachable and lets remove find its cookie.
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnShowMsg'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnShowMsg(_IRXCPCSyncEvents_OnShowMsgEventHandler value)
		{
            // Removing a delegate that was never added, or removing after full release, does
            // nothing.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    // cnt is the count before removal. The loop breaks right after RemoveAt, so it
                    // never indexes past the shrunk list.
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						// Delegate Equals compares target and method. Only helpers created for
						// this event have this delegate set, so helpers for other events are
						// skipped. Only the first match is removed.
						if ((aHelper.m_OnShowMsgDelegate != null) && (aHelper.m_OnShowMsgDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            // After Unadvise the engine stops calling this helper.
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                // cnt of 1 means this was the last helper of any event. The
                                // connection point's COM reference is released and the list
                                // dropped, so the next add goes through Init again.
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		

		/// <summary>
		/// Attachee au delegue 'OnShowDialog'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnShowDialog(_IRXCPCSyncEvents_OnShowDialogEventHandler value)
		{
            // Same pattern as OnShowMsg: one advised helper per subscription, holding only this
            // event's delegate.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnShowDialogDelegate=value;
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnShowDialog'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnShowDialog(_IRXCPCSyncEvents_OnShowDialogEventHandler value)
		{
            // Same removal rules as OnShowMsg. The connection point is released only when no
            // helper for any event remains.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						if ((aHelper.m_OnShowDialogDelegate != null) && (aHelper.m_OnShowDialogDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		

		/// <summary>
		/// Attachee au delegue 'OnShowStatusWnd'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnShowStatusWnd(_IRXCPCSyncEvents_OnShowStatusWndEventHandler value)
		{
            // One advised helper per subscription; Init runs again if everything was released.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnShowStatusWndDelegate=value;
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnShowStatusWnd'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnShowStatusWnd(_IRXCPCSyncEvents_OnShowStatusWndEventHandler value)
		{
            // Matches on the status-window show delegate only. Other events' helpers count towards
            // the release check.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						if ((aHelper.m_OnShowStatusWndDelegate != null) && (aHelper.m_OnShowStatusWndDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		

		/// <summary>
		/// Attachee au delegue 'OnHideStatusWnd'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnHideStatusWnd(_IRXCPCSyncEvents_OnHideStatusWndEventHandler value)
		{
            // One advised helper per subscription, holding only the hide delegate.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnHideStatusWndDelegate=value;
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnHideStatusWnd'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnHideStatusWnd(_IRXCPCSyncEvents_OnHideStatusWndEventHandler value)
		{
            // Removes the first matching helper and unadvises its cookie. The connection point is
            // released only when the list held one helper.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						if ((aHelper.m_OnHideStatusWndDelegate != null) && (aHelper.m_OnHideStatusWndDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		

		/// <summary>
		/// Attachee au delegue 'OnUpdateStatusWnd'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnUpdateStatusWnd(_IRXCPCSyncEvents_OnUpdateStatusWndEventHandler value)
		{
            // One advised helper per subscription, holding only the update delegate.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnUpdateStatusWndDelegate=value;
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnUpdateStatusWnd'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnUpdateStatusWnd(_IRXCPCSyncEvents_OnUpdateStatusWndEventHandler value)
		{
            // Same removal and release rules as the other events.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						if ((aHelper.m_OnUpdateStatusWndDelegate != null) && (aHelper.m_OnUpdateStatusWndDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		

		/// <summary>
		/// Attachee au delegue 'OnDestroyStatusWnd'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnDestroyStatusWnd(_IRXCPCSyncEvents_OnDestroyStatusWndEventHandler value)
		{
            // One advised helper per subscription. This handler takes no arguments.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnDestroyStatusWndDelegate=value;
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnDestroyStatusWnd'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnDestroyStatusWnd(_IRXCPCSyncEvents_OnDestroyStatusWndEventHandler value)
		{
            // Same removal and release rules as the other events.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						if ((aHelper.m_OnDestroyStatusWndDelegate != null) && (aHelper.m_OnDestroyStatusWndDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		

		/// <summary>
		/// Attachee au delegue 'OnSyncEngineStatusChanged'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnSyncEngineStatusChanged(_IRXCPCSyncEvents_OnSyncEngineStatusChangedEventHandler value)
		{
            // One advised helper per subscription for state changes.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnSyncEngineStatusChangedDelegate=value;
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnSyncEngineStatusChanged'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnSyncEngineStatusChanged(_IRXCPCSyncEvents_OnSyncEngineStatusChangedEventHandler value)
		{
            // Same removal and release rules as the other events.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						if ((aHelper.m_OnSyncEngineStatusChangedDelegate != null) && (aHelper.m_OnSyncEngineStatusChangedDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		

		/// <summary>
		/// Attachee au delegue 'OnInvokeAssemblyInteraction'
		/// </summary>
		/// <param name="value">delegue a attacher</param>
		public void add_OnInvokeAssemblyInteraction(_IRXCPCSyncEvents_OnInvokeAssemblyInteractionEventHandler value)
		{
            // One advised helper per subscription. The handler's ref return value goes back to the
            // engine.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    Init();
                //cree un nouvel helper lie a l'evenement demande
                _IRXCPCSyncEvents_SinkHelper aHelper = new _IRXCPCSyncEvents_SinkHelper();
				int cookie = 0;
				m_ConnectionPoint.Advise(aHelper,out cookie);
                aHelper.m_dwCookie = cookie;
                //stocker dans la liste dans aHelper l'adresse et le handle du handler d'evenement
				aHelper.m_OnInvokeAssemblyInteractionDelegate=value;
				m_aEventSinkHelpers.Add(aHelper);
            }//lock
		}
		
		/// <summary>
		/// Detache au delegue 'OnInvokeAssemblyInteraction'
		/// </summary>
		/// <param name="value">delegue a detacher</param>
		public void remove_OnInvokeAssemblyInteraction(_IRXCPCSyncEvents_OnInvokeAssemblyInteractionEventHandler value)
		{
            // Same removal and release rules as the other events.
            lock (this)
            {
                //rechercher l'helper correspondant au delegue a supprimer
                if (m_aEventSinkHelpers != null)
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        _IRXCPCSyncEvents_SinkHelper aHelper = (_IRXCPCSyncEvents_SinkHelper)m_aEventSinkHelpers[i];
						if ((aHelper.m_OnInvokeAssemblyInteractionDelegate != null) && (aHelper.m_OnInvokeAssemblyInteractionDelegate.Equals(value)))
                        {
                            //remove the helper that fits the delegate to remove
                            m_aEventSinkHelpers.RemoveAt(i);
                            m_ConnectionPoint.Unadvise(aHelper.m_dwCookie);
                            //s'il ne reste plus de helpers, on peut liberer tous les objets references
                            if (cnt <= 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
								m_ConnectionPoint=null;
								m_aEventSinkHelpers=null;
                            }
                            break;
                        }
                    }
                }
            }//lock
		}
		
        /// <summary>
        /// Constructor passing the source object
        /// </summary>
        /// <param name="source">source object</param>
        public _IRXCPCSyncEvents_EventProvider(object source)
        {
            // The source must implement IConnectionPointContainer. Otherwise the cast throws here,
            // not on the first subscription.
            m_ConnectionPointContainer=(IConnectionPointContainer)source;
        }

        //IDisposable interface

			/// <summary>
        /// Liberation de l'objet
        /// </summary>
		public void Dispose()
        {
            // Runs the finalization logic directly, then suppresses the finalizer so it does not
            // run a second time.
            Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
