/*
 * Wraps the native certificate sync engine for one device behind managed calls. The constructor
 * creates the engine with a native logger that forwards to LogService and publishes its library
 * pointers on CertSyncManager; UnInitialize releases them. In between, device data comes in
 * through the FromDevice and FromBes calls as native records converted by DbAccessHelper. The
 * ToDevice and ToBes calls hand back engine actions wrapped as managed objects. Native records
 * made here are released within the same call.
 */
using System;
using System.Collections;
using CalneVio.Services.Device.DatabaseAPI;

namespace CalneVio.CertSync
{
    /// <summary>
    /// The native half of ICertSyncLib: the calls into the native certificate sync engine, with the device records
    /// converted to and from its native form.
    /// </summary>
    public unsafe partial class ICertSyncLib
    {
        /// <summary>
        /// Loads the engine for one device: its cache folder and its options' registry key. The server and
        /// preference libraries of the engine become the ones CertSyncManager hands out.
        /// </summary>
        public ICertSyncLib(string cacheFolder, string registryKey)
        {
            // Log lines from native code are passed to LogService.InsertLogLine.
            m_nativeLogger = INativeLogger.Create(new LogService().InsertLogLine);
            _certSyncLib = CertSyncLib.Create(cacheFolder, registryKey, m_nativeLogger);
            // The static CertSyncManager fields point at the engine built last, so a second
            // instance replaces the first one's libraries.
            CertSyncManager._certSyncLib = _certSyncLib;
            CertSyncManager._certSyncServerLib = _certSyncLib->Engine.ServerLib;
            CertSyncManager._certSyncPreferenceLib = _certSyncLib->Engine.PreferenceLib;
        }

        private CertSyncEngine Engine
        {
            get { return _certSyncLib->Engine; }
        }

        public void UnInitialize()
        {
            // The null check makes a second call skip the release, but Dispose still runs every
            // time.
            if (_certSyncLib != null)
            {
                // The engine's actions are released before the engine itself.
                Engine.ReleaseActions();
                // Clears the shared pointers only if they still belong to this engine, so a newer
                // instance's libraries are left alone.
                if (CertSyncManager._certSyncLib == _certSyncLib)
                {
                    CertSyncManager._certSyncLib = null;
                    CertSyncManager._certSyncServerLib = null;
                    CertSyncManager._certSyncPreferenceLib = null;
                }
                CertSyncLib.Release(_certSyncLib);
                _certSyncLib = null;
            }
            Dispose();
        }

        /// <summary>
        /// Makes one wrapper per native certificate, in the same order; an empty array gives an
        /// empty result.
        /// </summary>
        internal static ICertificate[] Wrap(Certificate*[] certificates)
        {
            ICertificate[] result = new ICertificate[certificates.Length];
            for (int i = 0; i < certificates.Length; i++)
            {
                result[i] = new ICertificate(certificates[i]);
            }
            return result;
        }

        internal static ArrayList Wrap(SyncAction*[] actions)
        {
            ArrayList result = new ArrayList();
            foreach (SyncAction* action in actions)
            {
                result.Add(new ISyncAction(action));
            }
            return result;
        }

        /// <summary>
        /// count is set to the array length, for callers that want the number separately.
        /// </summary>
        public ICertificate[] GetCertificates(int filter, ref int count)
        {
            ICertificate[] certificates = Wrap(Engine.GetCertificates(filter));
            count = certificates.Length;
            return certificates;
        }

        /// <summary>1 imported, 2 unreadable, 3 password needed or wrong.</summary>
        public int importCertificate(string path, string password)
        {
            return Engine.ImportCertificate(path, password);
        }

        public bool passwordStatus(IDatabaseRecord record, ref int state, ref int attemptsLeft, ref int attemptsMax)
        {
            // The temporary record is released in the finally block, so it is freed even when the
            // engine call throws.
            DatabaseRecord* nativeRecord = DbAccessHelper.getNativeRecord(record);
            try
            {
                return CertSyncEngine.PasswordStatus(nativeRecord, out state, out attemptsLeft, out attemptsMax);
            }
            finally
            {
                NativeDevice.Utilities.ReleaseRecord(nativeRecord);
            }
        }

        public IDatabaseRecord passwordSet(IDatabaseRecord record, string password)
        {
            DatabaseRecord* nativeRecord = DbAccessHelper.getNativeRecord(record);
            // takeManagedRecord copies the answer and then releases both the answer and the
            // temporary record.
            DatabaseRecord* answer = CertSyncEngine.PasswordSet(nativeRecord, password);
            return DbAccessHelper.takeManagedRecord(answer, nativeRecord);
        }

        public IDatabaseRecord passwordComputeResponse(IDatabaseRecord record, string password)
        {
            DatabaseRecord* nativeRecord = DbAccessHelper.getNativeRecord(record);
            DatabaseRecord* answer = CertSyncEngine.PasswordComputeResponse(nativeRecord, password);
            return DbAccessHelper.takeManagedRecord(answer, nativeRecord);
        }

        public void FromDevice_KeyStoreCache(IDatabaseRecord[] records, int numRecords)
        {
            // The engine receives numRecords, but the release covers records.Length, which is
            // every record that was converted.
            DatabaseRecord** nativeRecords = DbAccessHelper.getNativeRecord(records);
            // The handheld and trusted key stores differ only in the store constant passed to the
            // same engine call.
            Engine.FromDeviceKeyStore(nativeRecords, numRecords, CertSyncEngine.HandheldKeyStore);
            DbAccessHelper.releaseNativeRecords(nativeRecords, records.Length);
        }

        public void FromDevice_TrustedKeyStoreCache(IDatabaseRecord[] records, int numRecords)
        {
            DatabaseRecord** nativeRecords = DbAccessHelper.getNativeRecord(records);
            Engine.FromDeviceKeyStore(nativeRecords, numRecords, CertSyncEngine.TrustedKeyStore);
            DbAccessHelper.releaseNativeRecords(nativeRecords, records.Length);
        }

        public void FromDevice_AddressBookCache(IDatabaseRecord[] records, int numRecords)
        {
            DatabaseRecord** nativeRecords = DbAccessHelper.getNativeRecord(records);
            Engine.FromDeviceAddressBook(nativeRecords, numRecords);
            DbAccessHelper.releaseNativeRecords(nativeRecords, records.Length);
        }

        public void FromDevice_SmimeState(bool smimeCapable)
        {
            Engine.FromDeviceSmimeState(smimeCapable);
        }

        public void FromBes_Update(bool smimeEnabledServer, string devicePin, string emailAddress)
        {
            Engine.FromBesUpdate(smimeEnabledServer, devicePin, emailAddress);
        }

        public void FromBes_ItPolicy(string randomSourceUrl)
        {
            Engine.FromBesItPolicy(randomSourceUrl);
        }

        /// <summary>Null when there is nothing for the BES.</summary>
        public IBesAction toBes_Update()
        {
            BesAction* action = Engine.ToBesUpdate();
            // A null native action maps to null rather than to an empty wrapper.
            return action == null ? null : new IBesAction(action);
        }

        public ArrayList toDevice_InjectRandomData()
        {
            return Wrap(Engine.ToDeviceInjectRandomData());
        }

        /// <summary>The certificates that could not be turned into actions are kept for GetFailedCertificates.</summary>
        public ArrayList toDevice_SynchronizeCertificates()
        {
            Certificate*[] failed;
            ArrayList actions = Wrap(Engine.ToDeviceSynchronizeCertificates(out failed));
            // Each call replaces the failed list left by the previous sync.
            managedFailedCertificates = Wrap(failed);
            return actions;
        }

        public void CloneSettings(string sourceKey, string sourceFolder, string targetKey, string targetFolder)
        {
            // These are static engine calls that work on settings stored under a registry key and
            // folder, without using this instance's engine.
            CertSyncLib.CloneSettings(sourceKey, sourceFolder, targetKey, targetFolder);
        }

        public void DiscardSettings(string key, string folder)
        {
            CertSyncLib.DiscardSettings(key, folder);
        }
    }
}
