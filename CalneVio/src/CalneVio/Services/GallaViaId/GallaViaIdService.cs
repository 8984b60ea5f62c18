/*
 * Tracks one signed-in BBID principal and the list of peer devices tied to it, on top of a COM
 * BBID manager and a COM peer manager. The constructor creates both COM objects and registers
 * itself for peer-manager callbacks through Advise(this). It then restores a principal whose
 * EcoIdHash is among the enabled peer-to-peer links. Sign-in runs CreateLoginSession and then
 * VerifyLoginSession or CancelLoginSession, and a verified principal becomes CurrentPrincipal.
 * Device loading runs on one background work queue, while _lockCurrentPrincipal guards the
 * principal and the device list together. Changes are announced through OnCurrentPrincipalChanged
 * and OnPrincipalPeerDevicesChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Interop.PeerManagerLib;
using Microsoft.Practices.Unity;
using Torrora.Common.Utilities;
using Torrora.Common.Utilities.Events;
using CalneVio.Common;
using CalneVio.Shell;
using CalneVio.Shell.Commands;
using CalneVio.Shell.Views;

namespace CalneVio.Services.GallaViaId
{
    /// <summary>
    /// Is registered with the peer manager through Advise(this) in the constructor, so the peer
    /// manager calls HandlePeerManagerUpdate on this object when devices or the principal change.
    /// </summary>
    internal class GallaViaIdService : IGallaViaIdService, IPeerManagerClient2
    {
        /// <summary>
        /// Counts RequestPeerDeviceUpdate tasks that are running. It is changed only through
        /// Interlocked, so IsBusy stays true while any refresh is in progress.
        /// </summary>
        private int m_busyCount;

        /// <summary>
        /// Wraps a COM principal. Each string getter catches any exception from the COM call, logs
        /// it and returns an empty string, so callers never see a COM failure from these
        /// properties.
        /// </summary>
        private class GallaViaIdPrincipal : IGallaViaIdPrincipal
        {
            private IBBIDPrincipal _principal;

            public GallaViaIdPrincipal(IBBIDPrincipal principal)
            {
                _principal = principal;
                // The log line reads EmailAddress and EcoIdHash through the guarded getters, so a
                // principal whose COM calls fail is still constructed.
                LogService.Logger.InfoFormat("Creating new BBIDPrincipal.  Email: \"{0}\" EcoidHash: \"{1}\"", EmailAddress, EcoIdHash);
            }

            /// <summary>
            /// Exposes the wrapped COM object to code inside this class.
            /// </summary>
            internal IBBIDPrincipal Principal
            {
                get { return _principal; }
            }

            public string EmailAddress
            {
                get
                {
                    try
                    {
                        return _principal.EmailAddress;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Error accessing email address. Error: {0}", e.ToString());
                    }
                    return "";
                }
            }

            public string EcoIdHash
            {
                get
                {
                    try
                    {
                        return _principal.EcoIDHash;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Error accessing EcoIdHash. Error: {0}", e.ToString());
                    }
                    return "";
                }
            }

            public string FirstName
            {
                get
                {
                    try
                    {
                        return _principal.FirstName;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Error accessing FirstName. Error: {0}", e.ToString());
                    }
                    return "";
                }
            }

            public string LastName
            {
                get
                {
                    try
                    {
                        return _principal.LastName;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Error accessing FirstName. Error: {0}", e.ToString());
                    }
                    return "";
                }
            }

            /// <summary>
            /// Joins the two names with one space, so "Ann" and "Lee" give "Ann Lee". If either COM
            /// read throws, the whole result is an empty string rather than half a name.
            /// </summary>
            public string FullName
            {
                get
                {
                    try
                    {
                        return _principal.FirstName + " " + _principal.LastName;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Error accessing FullName. Error: {0}", e.ToString());
                    }
                    return "";
                }
            }
        }

        /// <summary>
        /// Holds the out values of CreateBBIDLoginSession without changing them. LoginSessionToken
        /// is the value that CancelLoginSession and VerifyLoginSession pass back to the manager.
        /// Both methods reject any session object that is not of this type.
        /// </summary>
        private class GallaViaIdLoginSession : IGallaViaIdLoginSession
        {
            public GallaViaIdLoginSession(string loginUrl, string returnUrl, string loginPostData, string appidToken, int loginToken)
            {
                LoginUrl = loginUrl;
                ReturnUrl = returnUrl;
                LoginPostData = loginPostData;
                AppIdToken = appidToken;
                LoginSessionToken = loginToken;
            }

            public string LoginUrl { get; private set; }
            public string ReturnUrl { get; private set; }
            public string LoginPostData { get; private set; }
            public string AppIdToken { get; private set; }
            public int LoginSessionToken { get; private set; }
        }

        /// <summary>
        /// True while at least one RequestPeerDeviceUpdate task is between its Interlocked
        /// increment and its decrement.
        /// </summary>
        public bool IsBusy
        {
            get 
            { 
                return m_busyCount > 0;
            }
        }

        /// <summary>
        /// One lock guards both _currentPrincipal and _principalPeerDevices, so the device list is
        /// never read or rebuilt while the principal is being swapped.
        /// </summary>
        private object _lockCurrentPrincipal;
        private IGallaViaIdPrincipal _currentPrincipal;
        /// <summary>
        /// Null means no list is loaded: there is no principal, a logout happened, or a refresh is
        /// pending. An empty list means the list was loaded and no devices were found.
        /// </summary>
        private List<PrincipalPeerDevice> _principalPeerDevices;

        /// <summary>
        /// Holds the cookie returned by Advise. The finalizer calls Unadvise with it while it is
        /// non-null and then sets it to null.
        /// </summary>
        private int? _adviseCookie = 0;
        private IBBIDManager _bbidManager;
        private IPeerManager _peerManager;
        /// <summary>
        /// Runs link setup, reloads and refreshes one at a time on a single background thread, so
        /// COM callbacks and UI callers do not run those steps themselves.
        /// </summary>
        private QueueWorkThread<Action> _workQueue;

        public GallaViaIdService()
        {
            _lockCurrentPrincipal = new object();
            _principalPeerDevices = null;
            // The worker is started before the COM objects are created, so work queued by the
            // restore loop further down has a running thread to run on.
            _workQueue = new QueueWorkThread<Action>("gallaviaidservicethread", handleWorkQueueItem);
            _workQueue.Start();

            // When the application is exiting, the queue is only signalled to stop. It is stopped
            // for good when the application is disposed.
            ApplicationCommands.ApplicationExiting.RegisterCommand(new CommandBase((a) =>
                _workQueue.SignalToStop()
                ));

            ApplicationCommands.ApplicationDispose.RegisterCommand(new CommandBase((a) =>
                _workQueue.Stop()
                ));

            LogService.Logger.InfoFormat("Creating BBID Service");

            // If this creation or the peer manager creation fails, the constructor returns early
            // with that field left null. Every public method that checks _bbidManager then throws
            // BBIDServiceNotAvailable.
            try
            {
                var managerClass = Type.GetTypeFromCLSID(new Guid("4A7B0739-7726-42C6-847D-D3E2AF93458A"));
                _bbidManager = (BBIDManager)Activator.CreateInstance(managerClass);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Error occurred creating BBID Manager. Error: {0}", e.ToString());
                return;
            }

            try
            {
                var managerClass = Type.GetTypeFromCLSID(new Guid("2B3BD77C-65E8-4EB3-9A1C-948E7C80A01D"));
                _peerManager = (PeerManager)Activator.CreateInstance(managerClass);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Error occurred creating Peer Manager. Error: {0}", e.ToString());
                return;
            }

            // A failed Advise is only logged. The service keeps running but gets no peer-manager
            // callbacks.
            try
            {
                _adviseCookie = _peerManager.Advise(this);
            }
            catch (Exception e)
            {
                LogService.Logger.Error("[InitializeBbidP2PLink] Advise failed.", e);
            }

            // Restores a principal by matching each enabled link hash against the signed-in
            // principals. For example, with enabled hashes [h1, h2] and one principal whose hash
            // is h2, pass i=0 finds nothing, and pass i=1 sets CurrentPrincipal and stops the
            // outer loop through its CurrentPrincipal == null test.
            try
            {
                var bbids = _peerManager.EnabledPeerToPeerLinkBBIDs();
                var validCurrentPrincipal = _bbidManager.BBIDPrincipals;

                var length = bbids.Length;
                LogService.Logger.ErrorFormat("Logged in users: {0} Enabled users: {1}", validCurrentPrincipal.Count, length);

                for (var i = 0; i < length && CurrentPrincipal == null; ++i)
                {
                    for (uint j = 0; j < validCurrentPrincipal.Count; j++)
                    {
                        var p = validCurrentPrincipal.Item(j);
                        if (p.EcoIDHash == bbids[i])
                        {
                            CurrentPrincipal = new GallaViaIdPrincipal(p);
                            LogService.Logger.InfoFormat("Found valid active p2p principal. {0}", CurrentPrincipal.EmailAddress);

                            // Passes false because this link is already enabled.
                            // InitializeBbidP2PLink then only asks for a device refresh before it
                            // reloads.
                            _workQueue.QueueWork(() =>
                            {
                                InitializeBbidP2PLink(false);
                            });

                            break;
                        }
                    }
                }

                // Logs only when there were enabled links but none of them matched a signed-in
                // principal. Having no enabled links is not reported.
                if(length > 0 && CurrentPrincipal == null)
                {
                    LogService.Logger.ErrorFormat("Unable to locate valid principal");
                }
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Error occurred accessing valid bbidprincipals. Error: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Stops the worker and detaches from the peer manager. Errors are caught and logged,
        /// because an unhandled exception thrown from a finalizer ends the process.
        /// </summary>
        ~GallaViaIdService()
        {
            _workQueue.Stop();
            
            try
            {
                if (_peerManager != null)
                {
                    if (_adviseCookie != null)
                    {
                       _peerManager.Unadvise((int)_adviseCookie);
                        _adviseCookie = null;
                    }

                    _peerManager = null;
                }
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Error occured during peermanager unadvise.  {0}", e);
            }
        }

        /// <summary>
        /// Every queued action runs on the single "gallaviaidservicethread", one at a time in
        /// queue order.
        /// </summary>
        private void handleWorkQueueItem(Action action)
        {
            action.Invoke();
        }

        /// <summary>
        /// Requires a created manager and no current principal. It passes the fixed string
        /// "bblink-win" and the locale from GetServerLocale, and any COM failure is logged and
        /// rethrown as BBIDManagerCallFailed.
        /// </summary>
        public IGallaViaIdLoginSession CreateLoginSession()
        {
            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[InitializeLoginSession] invalid bbid manager");
                throw new GallaViaIdException("GallaViaIdService not available", GallaViaIdError.BBIDServiceNotAvailable);
            }

            if (CurrentPrincipal != null)
            {
                LogService.Logger.ErrorFormat("[InitializeLoginSession] There is already an active bbid login.");
                throw new GallaViaIdException("There is already an active bbid login", GallaViaIdError.BBIDPrincipalAlreadyAvailable);
            }

            string loginUrl = null;
            string returnUrl = null;
            string loginPostData = null;
            string appidToken = null;
            int loginToken = 0;
            try
            {
                _bbidManager.CreateBBIDLoginSession("bblink-win", GetServerLocale(), out loginUrl, out returnUrl, out loginPostData, out appidToken, out loginToken);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("Error occurred creating BBID Login Session. Error: {0}", e.ToString());
                throw new GallaViaIdException("CreateBBIDLoginSession failed.", GallaViaIdError.BBIDManagerCallFailed);
            }

            LogService.Logger.InfoFormat("New BBID Login Session: {0}", loginToken);
            return new GallaViaIdLoginSession(loginUrl, returnUrl, loginPostData, appidToken, loginToken);
        }

        /// <summary>
        /// The null-session check comes before the manager check, so a null session reports
        /// InvalidArgument even when the manager was never created.
        /// </summary>
        public void CancelLoginSession(IGallaViaIdLoginSession session)
        {
            if (session == null) { throw new GallaViaIdException("Invalid input.", GallaViaIdError.GeneralFailure_InvalidArgument); }
            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[CancelLoginSession] invalid bbid manager");
                throw new GallaViaIdException("GallaViaIdService not available", GallaViaIdError.BBIDServiceNotAvailable);
            }


            var loginSession = session as GallaViaIdLoginSession;
            if (loginSession == null)
            {
                LogService.Logger.ErrorFormat("[CancelLoginSession] invalid bbid login session");
                throw new GallaViaIdException("Invalid session", GallaViaIdError.GeneralFailure_InvalidArgument);
            }

            LogService.Logger.InfoFormat("Cancelling BBID Login Session: {0}", loginSession.LoginSessionToken);

            try
            {
                _bbidManager.CancelBBIDLoginSession(loginSession.LoginSessionToken);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("[CancelBBIDLoginSession] Error cancelling login session.  Error: {0}", e.ToString());
                throw new GallaViaIdException("CancelBBIDLoginSession failed.", GallaViaIdError.BBIDManagerCallFailed);
            }
        }

        /// <summary>
        /// Checks run in this order: manager present, inputs non-null, no principal already signed
        /// in, and a session created by CreateLoginSession. Each check throws its own
        /// GallaViaIdError.
        /// </summary>
        public IGallaViaIdPrincipal VerifyLoginSession(IGallaViaIdLoginSession session, string response)
        {
            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] invalid bbid manager");
                throw new GallaViaIdException("GallaViaIdService not available", GallaViaIdError.BBIDServiceNotAvailable);
            }
            if (session == null || response == null)
            {
                throw new GallaViaIdException("Invalid input.", GallaViaIdError.GeneralFailure_InvalidArgument);
            }

            if (CurrentPrincipal != null)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] There is already an active bbid login.");
                throw new GallaViaIdException("There is already an active bbid login", GallaViaIdError.BBIDPrincipalAlreadyAvailable);
            }

            var loginSession = session as GallaViaIdLoginSession;
            if (loginSession == null)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] invalid bbid login session");
                throw new GallaViaIdException("Invalid session", GallaViaIdError.GeneralFailure_InvalidArgument);
            }

            try
            {
                // A null principal is treated as a failure. That throw is inside the try, so the
                // general catch below logs it and throws a new BBIDManagerCallFailed exception in
                // its place.
                var newPrincipal = _bbidManager.VerifyBBIDLoginSessionResponse(loginSession.LoginSessionToken, response);
                if (newPrincipal == null)
                {
                    LogService.Logger.ErrorFormat("[VerifyLoginSession] Invalid principal returned.");
                    throw new GallaViaIdException("VerifyBBIDLoginSessionResponse failed.", GallaViaIdError.BBIDManagerCallFailed);
                }

                // The principal is set before the link work is queued. InitializeBbidP2PLink reads
                // CurrentPrincipal again when it runs, so a logout in between makes it return
                // without doing anything.
                CurrentPrincipal = new GallaViaIdPrincipal(newPrincipal);

                _workQueue.QueueWork(() =>
                {
                    InitializeBbidP2PLink(true);
                });

                return CurrentPrincipal;
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // This one COM error code is reported as a locked account and is not logged. Every
                // other COM error is logged and reported as BBIDManagerCallFailed.
                if (ce.ErrorCode == -2147209216)
                {
                    throw new GallaViaIdException("BBID account is locked", GallaViaIdError.BBIDLoginError_Locked);
                }

                LogService.Logger.ErrorFormat("[VerifyLoginSession] VerifyBBIDLoginSessionResponse failed.  Error: {0}", ce.ToString());
                throw new GallaViaIdException("VerifyBBIDLoginSessionResponse failed.", GallaViaIdError.BBIDManagerCallFailed);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("[VerifyLoginSession] VerifyBBIDLoginSessionResponse failed.  Error: {0}", e.ToString());
                throw new GallaViaIdException("VerifyBBIDLoginSessionResponse failed.", GallaViaIdError.BBIDManagerCallFailed);
            }
        }

        /// <summary>
        /// Reads the principal under the lock but calls LogoutPrincipal outside it, so the lock is
        /// not held during the COM call. A failed COM logout is only logged, and local state is
        /// cleared either way. Clearing the principal raises OnCurrentPrincipalChanged through the
        /// setter, and OnPrincipalPeerDevicesChanged is raised afterwards.
        /// </summary>
        public void LogoutCurrentPrincipal()
        {
            LogService.Logger.InfoFormat("[LogoutCurrentPrincipal] logout requested");
            if (_bbidManager == null)
            {
                LogService.Logger.ErrorFormat("[LogoutCurrentPrincipal] invalid bbid manager");
                throw new GallaViaIdException("GallaViaIdService not available", GallaViaIdError.BBIDServiceNotAvailable);
            }

            GallaViaIdPrincipal bbidPrincipal = null;
            lock (_lockCurrentPrincipal)
            {
                if (CurrentPrincipal == null)
                {
                    LogService.Logger.ErrorFormat("[LogoutCurrentPrincipal] Current principal null");
                    throw new GallaViaIdException("GallaViaIdService not available", GallaViaIdError.BBIDPrincipalUninitialized);
                }

                // The as-cast holds because the only non-null values this class ever assigns to
                // CurrentPrincipal are GallaViaIdPrincipal instances.
                bbidPrincipal = CurrentPrincipal as GallaViaIdPrincipal;
                LogService.Logger.InfoFormat("[LogoutCurrentPrincipal] logout: {0}", bbidPrincipal.EmailAddress);
            }

            try
            {
                _bbidManager.LogoutPrincipal(bbidPrincipal.EcoIdHash);
            }
            catch (Exception e)
            {
                LogService.Logger.ErrorFormat("[LogoutCurrentPrincipal] LogoutPrincipal failed. Exception: {0}", e.ToString());
            }

            LogService.Logger.InfoFormat("[LogoutCurrentPrincipal] Complete.");
            lock (_lockCurrentPrincipal)
            {
                CurrentPrincipal = null;
                _principalPeerDevices = null;
            }
            Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
        }

        /// <summary>
        /// Runs on the worker thread. With true, as after a new sign-in, it turns the peer-to-peer
        /// link on. With false, as for a restored principal, it asks for a refresh and discards the
        /// devices it returns. A failure in either step is logged, and ReloadPeerDevices still
        /// runs.
        /// </summary>
        private void InitializeBbidP2PLink(bool enableLink)
        {
            var principal = CurrentPrincipal;
            if (principal == null)
            {
                LogService.Logger.Error("[InitializeBbidP2PLink] Get Principal Peer Devices failed. The current BBID principal is not available.");
                return;
            }

            if (enableLink)
            {
                try
                {
                    _peerManager.EnableBBIDPeerToPeerLink(principal.EcoIdHash, true);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[InitializeBbidP2PLink] EnableBBIDPeerToPeerLink failed.", e);
                }
            }
            else
            {
                try
                {
                    IPeerDevices unused = null;
                    _peerManager.RefreshPeerDevices(principal.EcoIdHash, out unused);
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("[InitializeBbidP2PLink] RefreshPeerDevices failed.", e);
                }
            }

            ReloadPeerDevices();
        }

        /// <summary>
        /// Fetches the devices without holding the lock. UpdatePeerDevices then checks again that
        /// the same principal is still signed in before it stores the result.
        /// </summary>
        private void ReloadPeerDevices()
        {
            var principal = CurrentPrincipal;
            if (principal == null)
            {
                LogService.Logger.Error("[InitializeBbidP2PLink] Get Principal Peer Devices failed. The current BBID principal is not available.");
                return;
            }

            IPeerDevices peerDevices = null;
            
            try
            {
                _peerManager.BBIDPrincipalPeerDevices(principal.EcoIdHash, out peerDevices);
                UpdatePeerDevices(principal, peerDevices);
            }
            catch (Exception e)
            {
                LogService.Logger.Error("[GetPrincipalPeerDevices] Get the peer devices from the PeerManager is failed.", e);
            }
        }

        /// <summary>
        /// The principal is compared by EcoIdHash under the lock, because a logout or new sign-in
        /// may happen during the COM fetch. A stale result is dropped without raising the event.
        /// Otherwise the list is rebuilt in place and null entries are skipped, so three items with
        /// one null give a list of two.
        /// </summary>
        private void UpdatePeerDevices(IGallaViaIdPrincipal principal, IPeerDevices peerDevices)
        {
            lock (_lockCurrentPrincipal)
            {
                if (CurrentPrincipal == null ||
                    principal.EcoIdHash != CurrentPrincipal.EcoIdHash)
                {
                    LogService.Logger.Error("[GetPrincipalPeerDevices] Principal that initiated the request is no longer valid.");
                    return;
                }

                if (_principalPeerDevices == null)
                {
                    _principalPeerDevices = new List<PrincipalPeerDevice>();
                }
                else
                {
                    _principalPeerDevices.Clear();
                }

                // A null or empty result leaves an empty list rather than null, so readers see the
                // list as loaded with no devices.
                if (peerDevices == null || peerDevices.Count == 0)
                {
                    if (peerDevices == null)
                    {
                        LogService.Logger.InfoFormat("[GetPrincipalPeerDevices] The Peer Devices is not available. R: <NULL>");
                    }
                    else
                    {
                        LogService.Logger.InfoFormat("[GetPrincipalPeerDevices] The Peer Devices is not available. R: 0");
                    }
                }
                else
                {
                    for (uint i = 0; i < peerDevices.Count; i++)
                    {
                        var peerDevice = peerDevices.Item(i);
                        if (peerDevice == null)
                        {
                            LogService.Logger.Error("[GetPrincipalPeerDevices] The Peer Device is not available.");
                            continue;
                        }

                        _principalPeerDevices.Add(new PrincipalPeerDevice(peerDevice));
                    }
                }
            }

            // Raised outside the lock, so handlers that read PrincipalPeerDevices or IsPeerDevice
            // do not run while the lock is held.
            Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
        }

        /// <summary>
        /// Both accessors take the lock. The setter raises OnCurrentPrincipalChanged after
        /// releasing it, and does so on every assignment, including null replacing null.
        /// </summary>
        public IGallaViaIdPrincipal CurrentPrincipal
        {
            get
            {
                lock (_lockCurrentPrincipal)
                {
                    return _currentPrincipal;
                }
            }
            private set
            {
                lock (_lockCurrentPrincipal)
                {
                    _currentPrincipal = value;
                    if (_currentPrincipal != null)
                    {
                        LogService.Logger.InfoFormat("Setting new BBIDPrincipal Email: \"{0}\" EcoidHash: \"{1}\"", _currentPrincipal.EmailAddress, _currentPrincipal.EcoIdHash);
                    }
                    else
                    {
                        LogService.Logger.InfoFormat("Clearing bbid principal");
                    }
                }
                Eventer.Raise(this, OnCurrentPrincipalChanged);
            }
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers can go through it while the worker
        /// rebuilds the list. Null is passed through unchanged.
        /// </summary>
        public List<PrincipalPeerDevice> PrincipalPeerDevices
        {
            get 
            {
                lock (_lockCurrentPrincipal)
                {
                    return _principalPeerDevices == null ?
                        null : new List<PrincipalPeerDevice>(_principalPeerDevices);
                }
            }
        }

        /// <summary>
        /// Compares each device Pin with devicePin using string ==, which is case-sensitive. It
        /// returns false when no list is loaded.
        /// </summary>
        public bool IsPeerDevice(string devicePin)
        {
            lock (_lockCurrentPrincipal)
            {
                if (_principalPeerDevices == null)
                {
                    return false;
                }

                foreach (var pd in _principalPeerDevices)
                {
                    if (pd.Pin == devicePin)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps the installer's primary Windows language ID to the locale string sent with a login
        /// session. For example, 2057 gives "en-GB", and any ID not listed, such as 1033, gives the
        /// default "en".
        /// </summary>
        private static String GetServerLocale()
        {
            switch (RegistryManager.GetInstallerPrimaryLanguageID())
            { 
                case 1025:
                    return "ar";
                case 1069:
                    return "eu";
                case 1046:
                    return "pt-BR";
                case 1027:
                    return "ca";
                case 2052:
                    return "zh-CN";
                case 1028:
                    return "zh-TW";
                case 1050:
                    return "hr";
                case 1029:
                    return "cs";
                case 1030:
                    return "da";
                case 1043:
                    return "nl";
                case 2057:
                    return "en-GB";
                case 1035:
                    return "fi";
                case 1036:
                    return "fr";
                case 1110:
                    return "gl";
                case 1031:
                    return "de";
                case 1032:
                    return "el";
                case 1037:
                    return "iw";
                case 1081:
                    return "hi";
                case 1038:
                    return "hu";
                case 1057:
                    return "in";
                case 1040:
                    return "it";
                case 1041:
                    return "ja";
                case 1042:
                    return "ko";
                case 1044:
                    return "no";
                case 1045:
                    return "pl";
                case 2070:
                    return "pt";
                case 1048:
                    return "ro";
                case 1049:
                    return "ru";
                case 1034:
                    return "es";
                case 1053:
                    return "sv";
                case 1054:
                    return "th";
                case 1055:
                    return "tr";
                case 1066:
                    return "vi";
                case 1078:
                    return "af";
                case 1086:
                    return "ms";
                default:
                    return "en";
            }
        }

        #region interop.peermanagerlib managers

        /// <summary>
        /// Device updates are queued to the worker, so this callback returns without reloading. The
        /// four logout events clear the principal and then the device list, raising both events.
        /// PrincipalUpdate only raises OnCurrentPrincipalChanged again without changing the value,
        /// and any other event is only logged.
        /// </summary>
        public void HandlePeerManagerUpdate(PeerManagerEvent evt)
        {
            LogService.Logger.InfoFormat("[HandlePeerManagerUpdate] - Event: {0}", evt);
            switch (evt)
            {
                case PeerManagerEvent.PeerManagerEvent_PeerDeviceUpdate:
                    _workQueue.QueueWork(() =>
                    {
                        ReloadPeerDevices();
                    });
                    break;
                case PeerManagerEvent.PeerManagerEvent_PrincipalLogout:
                case PeerManagerEvent.PeerManagerEvent_PrincipalLogout_Timeout:
                case PeerManagerEvent.PeerManagerEvent_PrincipalLogout_PeerRegistrationDenied:
                case PeerManagerEvent.PeerManagerEvent_PrincipalLogout_PeerDeviceCountExceeded:
                    CurrentPrincipal = null;
                    lock (_lockCurrentPrincipal)
                    {
                        _principalPeerDevices = null;
                    }
                    Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
                    break;
                case PeerManagerEvent.PeerManagerEvent_PrincipalUpdate:
                    Eventer.Raise(this, OnCurrentPrincipalChanged);
                    break;
            }
        }

        /// <summary>
        /// Builds an unstarted task. Under the lock it returns false if no one is signed in;
        /// otherwise it clears the list and queues the task on the worker. It then raises the
        /// device event, so listeners see the null pending list, and blocks until the worker has
        /// run the task.
        /// </summary>
        public bool RequestPeerDeviceUpdate()
        {
            Task<bool> a = new Task<bool>(() =>
            {
                Interlocked.Increment(ref m_busyCount);

                var principal = CurrentPrincipal;
                try
                {
                    if (principal == null)
                    {
                        LogService.Logger.Error("[refreshPeerDevicesDelegate] No bbid principal available.");
                        // Returning true when the principal has gone means "nothing to refresh",
                        // not a failure. Only an exception from the refresh gives false.
                        return true;
                    }

                    IPeerDevices peerDevices;
                    _peerManager.RefreshPeerDevices(principal.EcoIdHash, out peerDevices);
                    UpdatePeerDevices(principal, peerDevices);

                    return true;
                }
                catch (Exception e)
                {
                    LogService.Logger.Error("An error occured refreshing your bbid devices.", e);
                }
                finally
                {
                    Interlocked.Decrement(ref m_busyCount);
                }

                return false;
            });
            lock (_lockCurrentPrincipal)
            {
                if (_currentPrincipal == null)
                {
                    return false;
                }
                // Setting the list to null before queuing marks the refresh as pending.
                // UpdatePeerDevices creates a new list when it stores the result.
                _principalPeerDevices = null;
                _workQueue.QueueWork(a.RunSynchronously);
            }
            Eventer.Raise(this, OnPrincipalPeerDevicesChanged);
            a.Wait();
            return a.Result;
        }

        /// <summary>
        /// Gives the peer manager the handle of the main window, resolved from the application
        /// container and narrowed to a 32-bit int.
        /// </summary>
        public void HandleHwndRequest(out int hwnd)
        {
            hwnd = DesktopApplication.Resolver.Resolve<MainWindow>().HWnd.ToInt32();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised on every assignment to CurrentPrincipal and on each PrincipalUpdate event from
        /// the peer manager.
        /// </summary>
        public event EventHandler OnCurrentPrincipalChanged;

        /// <summary>
        /// Raised after each stored device reload, after a logout, and when RequestPeerDeviceUpdate
        /// marks the list as pending.
        /// </summary>
        public event EventHandler OnPrincipalPeerDevicesChanged;

        #endregion
    }
}
