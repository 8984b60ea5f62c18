/*
 * Hosts an ActiveX control, chosen by the class id given to AxHost, and acts as its OLE client
 * site and service provider. When AxHost attaches interfaces, this instance becomes the control's
 * client site and AttachInterfacesComplete fires. Through that site the control can call
 * QueryService, which answers just one interface id, with a new MediaPlayerHostInfo marshalled as
 * IWMPRemoteMediaServices. The other client-site calls throw a COMException carrying E_NOTIMPL.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Torrora.Application.Logging;
using Torrora.Application.Utilities.Constants;

namespace Torrora.Media.Source.WindowsMedia
{
    [ClassInterface(ClassInterfaceType.AutoDispatch), AxHost.ClsidAttribute("{6bf52a52-394a-11d3-b153-00c04f79faa6}"), ComVisible(true)]
    public class RemoteWindowsMediaPlayer : AxHost,
                                            IOleServiceProvider,
                                            IOleClientSite
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        #region event declarations

        public event EventHandler AttachInterfacesComplete;

        #endregion


        public RemoteWindowsMediaPlayer()
            : base("6bf52a52-394a-11d3-b153-00c04f79faa6")
        {

        }

        #region IOleClientSite Members

        void IOleClientSite.SaveObject()
        {
            throw new COMException("Not Implemented", E_NOTIMPL);
        }

        object IOleClientSite.GetMoniker(uint dwAssign, uint dwWhichMoniker)
        {
            throw new COMException("Not Implemented", E_NOTIMPL);
        }

        object IOleClientSite.GetContainer()
        {
            throw new COMException("Not Implemented", E_NOTIMPL);
        }

        void IOleClientSite.ShowObject()
        {
            throw new COMException("Not Implemented", E_NOTIMPL);
        }

        void IOleClientSite.OnShowWindow(bool fShow)
        {
            throw new COMException("Not Implemented", E_NOTIMPL);
        }

        void IOleClientSite.RequestNewObjectLayout()
        {
            throw new COMException("Not Implemented", E_NOTIMPL);
        }
        #endregion

        protected override void AttachInterfaces()
        {
            try
            {
                var oleObject = GetOcx() as IOleObject;
                // Setting the client site is what lets the control reach QueryService below. Any
                // failure, including a null IOleObject from the soft cast, is logged and the
                // completion event is not raised.
                oleObject.SetClientSite(this);
                if (AttachInterfacesComplete!=null)
                {
                    // Raised with a null sender and null arguments.
                    AttachInterfacesComplete(null,null);
                }

            }
            catch (Exception exception)
            {
                LogManager.FENRETOLogger.WriteExceptionToLog(exception, LogConstants.LOG_ID_DATASOURCE_ATTACH_ERROR);
            }
        }

        #region IOleServiceProvider Members

        IntPtr IOleServiceProvider.QueryService(ref Guid guidService, ref Guid riid)
        {
            // Only the requested interface id is compared and guidService is ignored; each match
            // creates a new MediaPlayerHostInfo.
            if (riid == new Guid("cbb92747-741f-44fe-ab5b-f1a48f3b2a59"))
            {
                IWMPRemoteMediaServices mediaPlayerHostInfo = new MediaPlayerHostInfo();

                return Marshal.GetComInterfaceForObject(mediaPlayerHostInfo, typeof(IWMPRemoteMediaServices));
            }

            // E_NOINTERFACE reports to the control that no other service is offered.
            throw new COMException("No Interface", E_NOINTERFACE);
        }
        #endregion
    }
}
