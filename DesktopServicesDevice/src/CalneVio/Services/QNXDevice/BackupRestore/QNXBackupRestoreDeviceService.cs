/*
 * Implements the device backup and restore service. The backup and restore entry points take
 * either the caller's database list or the list that GetDeviceCategories fetches from the device,
 * and turn it into per-category metadata for BackupDeviceInternal or RestoreDeviceInternal.
 * GetDeviceCategories authenticates, sends a backupStatus list command and parses the XML reply
 * into a dictionary keyed by category id. It returns null when the reply is unusable, and callers
 * turn that null into UnableToLoadBackupCategory. RestoreDevice takes the device lock and keeps
 * its cookie in _lockCookie; Dispose releases it through Uninitialize, and
 * DeviceUpdateEventHandler releases it when the transport goes away. Several interface members
 * only log, then either throw NotSupportedException or return null.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Security;
using System.Security.Cryptography;
using System.Net.Security;

using CalneVio.Services.Device;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice.HttpControlChannel;

namespace CalneVio.Services.QNXDevice.BackupRestore
{
    partial class QNXBackupRestoreDeviceService : InternalDeviceServiceValidator,
                                          IBackupRestoreDeviceService
    {
        private static readonly string _backupFileExtension = ".bbb";
        private static readonly string _backupDummyFileExtension = ".dtmp";
        private static readonly int _backupActivityRequestMax = 60;
        private static readonly int _backupActivityRequestDelay = 100;
        private static readonly int _backupRetryRequestDelay = 1500;
        private static readonly int _backupHandShakeRetryCount = 1;

        private QNXDeviceInternal                   m_device = null;
        private IDeviceBackupRestoreEventHandler    m_eventHandler = null;
        /// <summary>
        /// LockDevice fills this cookie through ref in RestoreDevice, and every later UnlockDevice
        /// call must pass the same cookie back.
        /// </summary>
        private object                              _lockCookie = null;
        /// <summary>
        /// Both reset flags are cleared at construction and at the start of each RestoreDevice;
        /// _restoreResetInProgress decides whether DeviceUpdateEventHandler may release the lock.
        /// </summary>
        private bool                                _restoreResetPending;
        private bool                                _restoreResetInProgress;

        public QNXBackupRestoreDeviceService(IDeviceServiceValidator serviceValidator, QNXDeviceInternal device, IDeviceBackupRestoreEventHandler eventHandler)
            : base(serviceValidator)
        {
            m_device = device;
            m_eventHandler = eventHandler;
            _restoreResetPending = false;
            _restoreResetInProgress = false;

            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::QNXBackupRestoreDeviceService:{0}] Creating QNXBackupRestoreDeviceService Service.", 
                                            m_device);
        }

        /// <summary>
        /// Runs only on an explicit Dispose, because releasing the lock touches the device object,
        /// which may already be finalized when the finalizer runs.
        /// </summary>
        private void DisposeManaged()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::~QNXBackupRestoreDeviceService:{0}] QNXBackupRestoreDeviceService Dispose.", 
                                            m_device);

            Uninitialize();
        }

        /// <summary>
        /// The finalizer path only logs and never calls Uninitialize, so it does not release the
        /// device lock.
        /// </summary>
        private void FinalizeUnmanaged()
        {
            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::!QNXBackupRestoreDeviceService:{0}] QNXBackupRestoreDeviceService Destroyed.",
                                            m_device);
        }

        ~QNXBackupRestoreDeviceService()
        {
            Dispose(false);
        }

        /// <summary>
        /// A disposing value of true comes from Dispose() and unlocks through DisposeManaged; false
        /// comes from the finalizer and only logs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                FinalizeUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses the finalizer so that the destroyed log line does not run again after an
            // explicit dispose.
            GC.SuppressFinalize(this);
        }

        #region IBackupRestoreDeviceService Members

        /// <summary>
        /// Always throws NotSupportedException after logging; the overload that takes
        /// IDeviceDatabaseInformation entries is the one that performs a backup.
        /// </summary>
        public virtual IBackupRestoreResults BackupDevice(List<string> databaseNames, bool IncludeMediaCard, string filename) //Not supported on QNX
        {
            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::BackupDevice:{0}] Database BackupDevice not supported.", 
                                            m_device);
            throw new NotSupportedException("Call not supported");
        }

        /// <summary>
        /// Builds one category per listed database, keyed by Name and holding its display name,
        /// record count, size and temp file name, then runs the shared backup path.
        /// </summary>
        public virtual IBackupRestoreResults BackupDevice(List<IDeviceDatabaseInformation> listDatabase, bool IncludeMediaCard, string filename)
        {
            BackupCategoryMetaData category = null;
            IDeviceDatabaseInformation databaseInfo = null;
            Dictionary<string, BackupCategoryMetaData> categories = null;
            category = null;
            databaseInfo = null;

            categories = new Dictionary<string, BackupCategoryMetaData>();

            if (listDatabase != null)
            {
                foreach (IDeviceDatabaseInformation listedDatabaseInfo in listDatabase)
                {
                    databaseInfo = listedDatabaseInfo;

                    category = new BackupCategoryMetaData();
                    category._name = databaseInfo.DisplayName;
                    category._count = databaseInfo.NumRecords;
                    category._filesize = databaseInfo.Size;
                    category._filename = databaseInfo.Name + Constants.backupCatFileExtension; //setting the temp file extensions depending on the database name
                    // Two entries with the same Name make Dictionary.Add throw ArgumentException
                    // before any backup starts.
                    categories.Add(databaseInfo.Name, category);
                }
            }
            else
            {
                // A null list is rejected, but an empty list passes through and produces an empty
                // category dictionary.
                throw (new BackupRestoreException(" Error during backup - Failed to load list of databases to be backed up", BackupRestoreErrorCode.UnableToLoadBackupCategory));
            }

            // Passes null as the password, which is the only difference from the matching
            // EncryptedBackupDevice overload.
            IBackupRestoreResults result = BackupDeviceInternal(IncludeMediaCard, categories, filename, null);
            return (result);
        }

        /// <summary>
        /// Backs up every category the device reports instead of a list chosen by the caller.
        /// </summary>
        public virtual IBackupRestoreResults BackupDevice(bool IncludeMediaCard, string filename)
        {
            Dictionary<string, BackupCategoryMetaData> categories = null;

            categories = GetDeviceCategories();
            // GetDeviceCategories returns null for a failed query or for a reply without
            // categories, and that null surfaces here as UnableToLoadBackupCategory.
            if (categories == null)
            {
                throw (new BackupRestoreException(" Error during backup - Impossible to retreive the list of categories from the device", BackupRestoreErrorCode.UnableToLoadBackupCategory));
            }

            IBackupRestoreResults result = BackupDeviceInternal(IncludeMediaCard, categories, filename, null);
            return (result);
        }

        public virtual IBackupRestoreResults RestoreDevice(List<IBackupDatabaseInformation> listDatabase, IBackupMediaCardInformation mediaCardBackup, string filename, SecureString password)
        {
            RestoreCategoryMetaData categoryApp = null;
            List<RestoreCategoryMetaData> categories = null;
            RestoreCategoryMetaData categoryData = null;
            IBackupDatabaseInformation databaseInfo = null;
            Exception exception = null;

            categories = null;
            categoryApp = null;
            databaseInfo = null;
            categoryData = null;

            // Cleared before locking, so flags left over from an earlier restore cannot block the
            // transport-removed unlock in DeviceUpdateEventHandler.
            _restoreResetPending = false;
            _restoreResetInProgress = false;

            try
            {
                // Registers DeviceUpdateEventHandler with the lock and receives the cookie into
                // _lockCookie, which Uninitialize and the handler later pass to UnlockDevice.
                m_device.LockDevice(this, DeviceUpdateEventHandler, ref _lockCookie);
            }
            catch (Exception lockEx)
            {
                exception = lockEx ;
                LogService.Logger.Error( string.Format("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::RestoreDevice:{0}]  Error locking device for restore",m_device.ToString()), exception );
                // The original exception is only logged; callers see FailedLockDevice, and no
                // restore work is attempted.
                throw (new BackupRestoreException("Error during restore - failed to lock device", BackupRestoreErrorCode.FailedLockDevice));
            }

            // Categories other than app keep the caller's order; the app entry, if there is one,
            // is added after the loop.
            categories = new List<RestoreCategoryMetaData>();
            categoryApp = null;

            //push the application category last because of a macm race condition
            foreach (IBackupDatabaseInformation listedDatabaseInfo in listDatabase)
            {
                databaseInfo = listedDatabaseInfo;
                categoryData = new RestoreCategoryMetaData(databaseInfo);

                // String.Equals is ordinal and case-sensitive here, so only an entry named exactly
                // app is deferred; if several entries match, only the last one is kept.
                if (databaseInfo.Name.Equals("app"))
                {
                    categoryApp = categoryData;
                }
                else
                {
                    categories.Add(categoryData);
                }
            }

            //push application category to the end of the queue
            if (categoryApp != null)
            {
                // For example, the input app, contacts, calendar is queued as contacts, calendar,
                // app.
                categories.Add(categoryApp);
            }

            // Hands the reordered list, file name and password to RestoreDeviceInternal while the
            // device is still locked.
            IBackupRestoreResults result = RestoreDeviceInternal(false, categories, filename, password);
            return (result);
        }

        /// <summary>
        /// Logs and returns null instead of throwing, so callers must check the result.
        /// </summary>
        public virtual IBackupRestoreResults RestoreDevice(bool IncludeMediaCard, string filename)
        {
            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::RestoreDevice:{0}] RestoreDevice not supported.", 
                                            m_device);
            IBackupRestoreResults result = null;
            return (result);
        }

        /// <summary>
        /// Builds categories the same way as the unencrypted list overload and differs only in
        /// passing password on to BackupDeviceInternal.
        /// </summary>
        public virtual IBackupRestoreResults EncryptedBackupDevice(List<IDeviceDatabaseInformation> listDatabase, bool IncludeMediaCard, string filename, SecureString password)
        {
            BackupCategoryMetaData category = null;
            IDeviceDatabaseInformation databaseInfo = null;
            Dictionary<string, BackupCategoryMetaData> categories = null;
            category = null;
            databaseInfo = null;
            categories = new Dictionary<string, BackupCategoryMetaData>();

            if (listDatabase != null)
            {
                foreach (IDeviceDatabaseInformation listedDatabaseInfo in listDatabase)
                {
                    databaseInfo = listedDatabaseInfo;
                    category = new BackupCategoryMetaData();
                    category._name = databaseInfo.DisplayName;
                    category._count = databaseInfo.NumRecords;
                    category._filesize = databaseInfo.Size;
                    category._filename = databaseInfo.Name + Constants.backupCatFileExtension; //setting the temp file extensions depending on the database name
                    categories.Add(databaseInfo.Name, category);
                }
            }
            else
            {
                throw (new BackupRestoreException(" Error during Encrypted Custom Backup - Failed to load list of databases to be backed up", BackupRestoreErrorCode.UnableToLoadBackupCategory));
            }

            IBackupRestoreResults result = BackupDeviceInternal(IncludeMediaCard, categories, filename, password);
            return (result);
        }

        /// <summary>
        /// Encrypted counterpart of BackupDevice(bool, string), backing up every category the
        /// device reports.
        /// </summary>
        public virtual IBackupRestoreResults EncryptedBackupDevice(bool IncludeMediaCard, string filename, SecureString password)
        {
            Dictionary<string, BackupCategoryMetaData> categories = null;

            categories = GetDeviceCategories();
            if (categories == null)
            {
                throw (new BackupRestoreException(" Error during backup - Impossible to retreive the list of categories from the device", BackupRestoreErrorCode.UnableToLoadBackupCategory));
            }

            IBackupRestoreResults result = BackupDeviceInternal(IncludeMediaCard, categories, filename, password);
            return (result);
        }

        /// <summary>
        /// Returns null after logging, like the unencrypted RestoreDevice(bool, string).
        /// </summary>
        public virtual IBackupRestoreResults EncryptedRestoreDevice(bool IncludeMediaCard, string filename, SecureString password)
        {
            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::EncryptedRestoreDevice:{0}] EncryptedRestoreDevice not supported.", 
                                            m_device);
            IBackupRestoreResults result = null;
            return (result);
        }

        /// <summary>
        /// Queries the device on every call. A failed or empty category list becomes a
        /// BackupRestoreException, so this method never returns null. Authentication and
        /// user-cancel exceptions from GetDeviceCategories also propagate.
        /// </summary>
        public virtual IDeviceDatabaseList DeviceDatabases()
        {
            Dictionary<string, BackupCategoryMetaData> categories = null;

            categories = GetDeviceCategories();
            if (categories == null)
            {
                throw (new BackupRestoreException(" Error during Backup or Restore - Impossible to retreive the list of categories from the device", BackupRestoreErrorCode.UnableToLoadBackupCategory));
            }

            IDeviceDatabaseList result = new DeviceImageDeviceDatabaseList(categories);
            return (result);
        }

        /// <summary>
        /// This method and the two ClearDeviceDatabase methods below only log and throw
        /// NotSupportedException.
        /// </summary>
        public virtual IBackupRestoreResults ClearInternalMediaCard()
        {
            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::ClearInternalMediaCard:{0}] DeviceDatabases not supported.", 
                                            m_device);
            throw new NotSupportedException("Call not supported");
        }

        public virtual void ClearDeviceDatabase(IDeviceDatabaseInformation database)
        {
            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::ClearDeviceDatabase:{0}] Database ClearDatabase not supported.", 
                                            m_device);
            throw new NotSupportedException("Call not supported");
        }

        public virtual void ClearDeviceDatabases(List<IDeviceDatabaseInformation> listDatabase)
        {
            LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::ClearDeviceDatabases:{0}] Database ClearDeviceDatabases not supported.", 
                                            m_device);
            throw new NotSupportedException("Call not supported");
        }

        /// <summary>
        /// Counts the space that overwritten databases will free. It adds the current size of each
        /// device database being restored to the free application space, then compares the result
        /// with the total size of the restore set.
        /// </summary>
        public virtual bool IsDeviceSpaceSufficientForRestore(List<IBackupDatabaseInformation> listRestoreDatabase)
        {
            IBackupDatabaseInformation restoreDatabaseInfo = null;
            IDeviceDatabaseList deviceDatabases = null;
            UInt64 restoreTotalSize = 0;
            UInt64 preRestoreFreeSpace = 0;
            IDeviceStatus status = null;
            restoreDatabaseInfo = null;
            deviceDatabases = null;
            IDeviceDatabaseInformation deviceDatabaseInfo = null;

            LogService.Logger.DebugFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::IsDeviceSpaceSufficientForRestore:{0}] IsDeviceSpaceSufficientForRestore.", 
                                            m_device);

            status = m_device.DeviceStatus;

            if (status == null)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::IsDeviceSpaceSufficientForRestore:{0}] IDeviceStatus is not available.", 
                                                m_device);
                // Without a device status there is no free-space figure, so the check fails with
                // NotSupportedException.
                throw new NotSupportedException("Call not supported");
            }

            // Fetched before summing so that space held by databases the restore will replace can
            // be counted as free; this call throws if the category query fails.
            deviceDatabases = this.DeviceDatabases();

            // Starts from the device's reported free application space, before any reclaimed sizes
            // are added.
            preRestoreFreeSpace = status.FreeApplicationSpace;
            restoreTotalSize = 0;

            if (listRestoreDatabase != null)
            {
                foreach (IBackupDatabaseInformation listedRestoreDatabaseInfo in listRestoreDatabase)
                {
                    restoreDatabaseInfo = listedRestoreDatabaseInfo;

                    // Every restore entry adds to the total, whether or not the device already
                    // holds it.
                    restoreTotalSize = restoreTotalSize + restoreDatabaseInfo.Size;

                    // Only a restore entry whose Name is found in the device list adds that
                    // database's current Size back to the free space.
                    if ((deviceDatabases != null) && (deviceDatabases.ContainsKey(restoreDatabaseInfo.Name) == true))
                    {
                        deviceDatabaseInfo = deviceDatabases[restoreDatabaseInfo.Name];
                        preRestoreFreeSpace = preRestoreFreeSpace + deviceDatabaseInfo.Size;
                    }
                }
            }

            // Example: with 100 free, restoring contacts (size 40, already on the device at 10)
            // and notes (size 80, not on the device) gives 110 free against a total of 120, so the
            // result is false. A null list gives a total of 0 and returns true.
            return (preRestoreFreeSpace >= restoreTotalSize);
        }

        #endregion

        /// <summary>
        /// Releases the lock only if the device reports it as locked, and logs failures instead of
        /// rethrowing so that Dispose does not throw.
        /// </summary>
        private void Uninitialize()
        {
            Exception ex = null;
            try
            {
                if (m_device.Locked == true)
                {
                    m_device.UnlockDevice(_lockCookie);
                }
            }
            catch (Exception lockEx)
            {
                ex = lockEx ;
                LogService.Logger.Error( string.Format("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::Uninitialize:{0}]  Error unlocking device",m_device.ToString()), ex );
            }
        }

        /// <summary>
        /// Returns a category dictionary keyed by device id, or null when the device reply is
        /// unusable; it throws only on failed authentication or user cancellation.
        /// </summary>
        private Dictionary<string, BackupCategoryMetaData> GetDeviceCategories()
        {
            BackupCategoryMetaData category = null;
            XmlNode node = null;
            int index;
            XmlDocument apiCmdResult = null;
            XmlNode rootNode = null;
            String apiCmdOutputStr = null;
            String categoryPath = null;
            String categoryID = null;
            String categoryName = null;
            String categoryCount = null;
            String categoryByteSize = null;
            String error = "";
            Dictionary<string, BackupCategoryMetaData> result = null;

            bool commandSucceded = true;
            NameValueCollection commandOpts = null;
            BackupRestoreErrorCode backupRestoreErrorCode = 0;
            Exception categoryBytesException = null;
            Exception exception = null;

            result = null;

            // Open a cmdcontrol channel
            bool authenticated = m_device.ValidateAuthentication(ref error);
            // A failed authentication throws CustomBackupUnable instead of returning null, so the
            // callers' null checks do not cover it.
            if (authenticated == false)
            {
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] Error during SetCategories - Authentication Failed - impossible to open a control channel - error: {0}", error);
                throw new BackupRestoreException(" Error during SetCategories - Authentication Failed - impossible to open a control channel", BackupRestoreErrorCode.CustomBackupUnable);
            }

            commandOpts = new NameValueCollection();   
            commandOpts.Add("query", "list");
            // Sends the backupStatus command with query=list; the parsed reply must contain a
            // Status node before any categories are read.
            apiCmdResult = m_device.TorroraTabletClient.SendCommand(CommandType.backupStatus, commandOpts, true);
            apiCmdOutputStr = WebResultParser.getNodeString(apiCmdResult, "Status", ref error);
            // A missing Status node marks the query as failed, and the method then returns null
            // instead of throwing.
            if (apiCmdOutputStr == null)
            {
                commandSucceded = false;
                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Status not found in response \nError: {0}", WebResultParser.extractXmlError(apiCmdResult));
            }
            else
            {
                if (apiCmdOutputStr != "Success")
                {
                    // The error id from the reply is cast to the device error enum so that
                    // cancellation can be told apart from other failures.
                    BackupRestoreDeviceErrorCode errorId = (BackupRestoreDeviceErrorCode)WebResultParser.extractXmlErrorID(apiCmdResult);
                    // User cancellation is the only device error that throws; any other status
                    // that is not Success only logs and marks the query as failed.
                    if (errorId == BackupRestoreDeviceErrorCode.UserCancel)
                    {
                        backupRestoreErrorCode = BackupRestoreErrorCode.UserCancelledOperation;
                        throw (new BackupRestoreException(WebResultParser.extractXmlError(apiCmdResult), backupRestoreErrorCode));
                    }

                    commandSucceded = false;
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Device not reporting Ready - Status: {0}\nError: {1}", apiCmdOutputStr, WebResultParser.extractXmlError(apiCmdResult));
                }
            }

            if (commandSucceded == true)
            {
                rootNode = apiCmdResult.DocumentElement;
                categoryPath = "//" + "BackupList" + "/" + "Categories";
                // Reads the first element matching //BackupList/Categories anywhere in the reply;
                // each child supplies id, name, count and bytesize attributes.
                node = rootNode.SelectSingleNode(categoryPath);
                if (node != null)
                {
                    // A Categories node with no children leaves result null, which callers treat
                    // like a failed query; children that all lack an id give an empty dictionary
                    // instead.
                    if (node.HasChildNodes == true)
                    {
                        result = new Dictionary<string, BackupCategoryMetaData>();
                        for (index = 0; index < node.ChildNodes.Count; index++)
                        {
                            category = new BackupCategoryMetaData();
                            categoryID = WebResultParser.getAttributeStringFromElement(node.ChildNodes[index], "id");
                            categoryName = WebResultParser.getAttributeStringFromElement(node.ChildNodes[index], "name");
                            categoryCount = WebResultParser.getAttributeStringFromElement(node.ChildNodes[index], "count");
                            categoryByteSize = WebResultParser.getAttributeStringFromElement(node.ChildNodes[index], "bytesize");

                            // Children without an id are logged and skipped, because the id is
                            // both the dictionary key and the base of the file name.
                            if (categoryID != null)
                            {
                                category._filename = categoryID + Constants.backupCatFileExtension; //setting the temp file extensions depending on the database name
                                if (categoryName != null)
                                {
                                    category._name = categoryName;
                                }
                                else
                                {
                                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetDesktopCategories - an error occured during SetCategories - Invalid Response format - Category name not found", new object[0]);
                                    // A missing name becomes an empty label instead of skipping
                                    // the category.
                                    category._name = "";
                                }

                                if (categoryCount != null)
                                {
                                    try
                                    {
                                        // Example: "12" gives 12, while "abc" throws
                                        // FormatException and "-5" throws OverflowException; both
                                        // are logged with a count of 0, so one bad attribute does
                                        // not drop the category.
                                        category._count = Convert.ToUInt64(categoryCount);
                                    }
                                    catch (Exception ex)
                                    {
                                        exception = ex ;
                                        LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Invalid Response format: Category count not convertible to int64: {0} ({1})", categoryCount, exception.Message);
                                        category._count = 0;
                                    }
                                }
                                else
                                {
                                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Invalid Response format - Category count not found", new object[0]);
                                    category._count = 0;
                                }

                                if (categoryByteSize != null)
                                {
                                    try
                                    {
                                        // An unparsable bytesize leaves the size at 0, and the
                                        // category is still added.
                                        category._filesize = (UInt64)(Convert.ToInt64(categoryByteSize));
                                    }
                                    catch (Exception ex)
                                    {
                                        categoryBytesException = ex;
                                        LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Invalid Response format - Category bytesize not convertible to int64: {0} ({1})", categoryByteSize, categoryBytesException.Message);
                                        category._filesize = 0;
                                    }
                                }
                                else
                                {
                                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Invalid Response format - Category bytesize not found", new object[0]);
                                    category._filesize = 0;
                                }

                                // A repeated id makes Dictionary.Add throw ArgumentException,
                                // which escapes this method.
                                result.Add(categoryID, category);
                            }
                            else
                            {
                                LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Category identifier not found", new object[0]);
                            }
                        }
                    }
                }
                else
                {
                    LogService.Logger.ErrorFormat("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::GetDeviceCategories] SetCategories - an error occured during SetCategories - Invalid Response format -No Categories section found", new object[0]);
                }
            }

            return (result);
        }

        /// <summary>
        /// Lock callback registered by RestoreDevice; it acts only on TransportRemoved and ignores
        /// every other update event.
        /// </summary>
        private void DeviceUpdateEventHandler(DeviceUpdateEventData update)
        {
            // Skipped while _restoreResetInProgress is true, so a transport drop during that phase
            // does not release the lock here.
            if ((update.updateEvent == DeviceUpdateEventType.TransportRemoved) && (!this._restoreResetInProgress))
            {
                LogService.Logger.DebugFormat(string.Format("[Torrora::Desktop::Services::QNXDevice::BackupRestore::QNXBackupRestoreDeviceService::DeviceUpdateEventHandler:{0}]  User disconnected device, cancelling operation.", m_device.ToString()), new object[0]);
                // Releases the lock with the cookie that RestoreDevice saved, so the device is not
                // left held after it disconnects.
                m_device.UnlockDevice(_lockCookie);
            }
        }
    }
}
