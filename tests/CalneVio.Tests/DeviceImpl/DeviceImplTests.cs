/*
 * Runs the desktop device layer end to end against a device built from a temporary folder. Each
 * test creates its own StandInDevice, which writes device.xml and a files tree, attaches the
 * device through the monitor and deletes the folder when disposed. The tests then use the database
 * service, the sync database settings, the volume file systems, and backup and restore. They check
 * results both through service calls and by reading device.xml or other files under the folder.
 * The shared xUnit collection stops these tests from running in parallel, because the device
 * folder is passed through a process-wide environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CalneVio.DataSync;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DatabaseAPI;
using CalneVio.Services.Device.Events;
using CalneVio.Services.Device.Storage;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.DeviceImpl
{
    /// <summary>The jobs of DesktopServicesDevice and CalneVio.DataSync.DeviceDbAccess on the native-device stand-in (one device folder per test).</summary>
    [Collection("NativeDevice")]
    public class DeviceImplTests
    {
        [Fact]
        public void Monitor_AttachesDeviceWithItsIdentity_AndDetachesIt()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                DeviceInternal device = standIn.Device;
                // The identity values below come straight from the device.xml attributes: pin
                // '2A3B4C5D', read as hex, gives 0x2A3B4C5D, and model and os give the model name
                // and software version.
                device.InitializeDevice(false);

                Assert.Equal(0x2A3B4C5Du, device.Pin);
                Assert.Equal("9700", device.DeviceHardware.ModelName);
                Assert.Equal("6.0.0.706", device.DeviceSoftware.GallaViaVersion);
                Assert.False(device.Inoperative);

                // The detach handler is subscribed before device.xml is deleted, so the event
                // cannot fire unobserved. Deleting the file is what makes the monitor report the
                // device as gone.
                ManualResetEvent detached = new ManualResetEvent(false);
                IDeviceInternal detachedDevice = null;
                standIn.Events.GetEvent<DeviceDetachedEvent>().Subscribe(d => { detachedDevice = d; detached.Set(); });
                File.Delete(Path.Combine(standIn.Root, "device.xml"));

                Assert.True(detached.WaitOne(20000));
                // Same, not Equal: the detached event must carry the very instance that was
                // attached, not a new object with the same identity.
                Assert.Same(device, detachedDevice);
                Assert.False(device.Attached);
            }
        }

        [Fact]
        public unsafe void DeviceDbAccess_ReadsAddsAndDeletesRecords()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                // The Address Book database in device.xml holds one record, uid 7, whose field tag
                // 1 is "Ada" stored as base64.
                IDatabaseService service = standIn.Device.DatabaseService(StandInDevice.Validator);
                service.Connect();
                CalneVio.Services.Device.DatabaseAPI.IDatabaseInformation addressBook = service.DatabaseInformation.Database(SyncDbDataType.AddressBook);

                DeviceDbAccess access = new DeviceDbAccess();
                Assert.True(access.Initialize(service, addressBook));
                Assert.True(access.ReadRecords(false));
                IDatabaseRecord ada = access.GetRecordAccessByUid(new UniqueId(7)).Record;
                Assert.Equal("Ada", Encoding.UTF8.GetString(ada.FindField(new FieldTag(1), false).Data));

                // SetField takes a raw pointer and a length, so the UTF-8 bytes are pinned with
                // fixed for the duration of the call; the record is written to the device only on
                // UpdateRecord.
                DeviceDbRecordAccess added = access.CreateRecordAccess(0);
                byte[] name = Encoding.UTF8.GetBytes("Grace");
                fixed (byte* data = name)
                {
                    Assert.True(added.SetField(1, 0, data, name.Length));
                }
                Assert.True(added.UpdateRecord());
                // Two records: the original Ada plus the newly added Grace.
                Assert.Equal(2u, service.GetNumberOfDatabaseRecords(addressBook.Handle));

                // The records are read again before deleting, so the access object is refreshed
                // after the add; uid 7 then loses its field tag 1 and the record itself, leaving
                // only Grace.
                Assert.True(access.ReadRecords(false));
                Assert.True(access.GetRecordAccessByUid(new UniqueId(7)).DeleteFields(1));
                Assert.True(access.GetRecordAccessByUid(new UniqueId(7)).DeleteRecord());
                Assert.Equal(1u, service.GetNumberOfDatabaseRecords(addressBook.Handle));
                // device.xml stores field bodies as base64 of UTF-8, so the check uses
                // StandInDevice.Field rather than the plain text.
                Assert.Contains(StandInDevice.Field("Grace"), File.ReadAllText(Path.Combine(standIn.Root, "device.xml")));
                service.Disconnect();
            }
        }

        [Fact]
        public void SyncDbInfoManager_SavesAndReloadsTheChosenDatabase()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IDatabaseService service = standIn.Device.DatabaseService(StandInDevice.Validator);
                service.Connect();

                // The manager is a singleton; destroying it first ensures this test does not pick
                // up an instance left by another test, and the final DestroyInstance leaves none
                // behind.
                SyncDbInfoManager.DestroyInstance();
                SyncDbInfoManager manager = SyncDbInfoManager.CreateInstance();
                Assert.True(manager.LoadSyncDbInfo(service, standIn.Root));
                Assert.True(manager.GetServiceChangeInfo(SyncDbDataType.Calendar).SetAction(SyncDbChangeInfo.ActionType.SelectDefaultDb));
                // Only Calendar is passed to the save, so only its choice is written to
                // DataSources.xml in the device folder.
                Assert.True(manager.SaveSyncDbInfo(service, standIn.Root, new List<string> { SyncDbDataType.Calendar }));
                Assert.Contains("dataType=\"Calendar\"", File.ReadAllText(Path.Combine(standIn.Root, "DataSources.xml")));

                SyncDbInfoManager.DestroyInstance();
                SyncDbInfoManager reloaded = SyncDbInfoManager.CreateInstance();
                Assert.True(reloaded.LoadSyncDbInfo(service, standIn.Root));
                SyncDbChangeInfo change = reloaded.GetServiceChangeInfo(SyncDbDataType.Calendar);
                // After the reload, the saved choice becomes the previous service name and no
                // change is pending. Memos was never saved, so it has no previous name.
                Assert.Equal("Calendar", change.PreviousServiceName);
                Assert.Equal(SyncDbChangeInfo.ChangeType.None, change.Change);
                Assert.Null(reloaded.GetServiceChangeInfo(SyncDbDataType.Memos).PreviousServiceName);
                SyncDbInfoManager.DestroyInstance();
            }
        }

        [Fact]
        public void DatabaseService_ReportsMissingRecordAndUnknownDatabase()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IDatabaseService service = standIn.Device.DatabaseService(StandInDevice.Validator);
                service.Connect();

                // Database handle 1 exists but has no record 99, which gives a record error;
                // handle 42 matches no database at all, which gives a database error. The
                // multi-source property throws NotAvailable on read.
                DatabaseException missing = Assert.Throws<DatabaseException>(() => service.GetDatabaseRecord(new DatabaseHandle(1), new RecordHandle(99)));
                Assert.Equal(DatabaseError.DbErrInvalidRecord, missing.DetailedError);
                DatabaseException unknown = Assert.Throws<DatabaseException>(() => service.GetNumberOfDatabaseRecords(new DatabaseHandle(42)));
                Assert.Equal(DatabaseError.DbErrDatabaseNotFound, unknown.DetailedError);
                Assert.Equal(DatabaseError.NotAvailable, Assert.Throws<DatabaseException>(() => service.MultiSourceDatabaseInformation).DetailedError);
            }
        }

        [Fact]
        public void MediaCard_OfTheShippedCharacteristics_ListsTheCardsFiles()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                // The files/SDCard folder is what the external volume exposes. Writing here puts a
                // file on the card without going through the file system under test.
                File.WriteAllText(Path.Combine(standIn.Root, "files", "SDCard", "song.mp3"), "on the card");
                IMassStorageVolume card = standIn.Device.MassStorageVolumes.GetVolume(MassStorageVolumeType.ExternalStore);
                IFileSystem fileSystem = standIn.Device.InterruptibleVolumeFileSystem(StandInDevice.Validator, card, MassStorageVolumeAccessMode.ReadWrite);

                // Paths are the volume's DftpPath joined with a backslash, whatever the host
                // separator.
                Assert.Contains(card.DftpPath + "\\song.mp3", fileSystem.GetFiles(card.DftpPath));
            }
        }

        [Fact]
        public void DftpFileSystem_ListsWritesAndReadsBackAFile()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                IMassStorageVolume store = standIn.Device.MassStorageVolumes.GetVolume(MassStorageVolumeType.InternalStore);
                // The internal store maps to files/store, where the constructor put
                // docs/readme.txt.
                IFileSystem fileSystem = standIn.Device.InterruptibleVolumeFileSystem(StandInDevice.Validator, store, MassStorageVolumeAccessMode.ReadWrite);
                string docs = store.DftpPath + "\\docs";

                Assert.Contains(docs + "\\readme.txt", fileSystem.GetFiles(docs));

                // Each stream is disposed before the next open, so the written text is flushed and
                // the file released before it is read back.
                using (StreamWriter writer = new StreamWriter(fileSystem.OpenFile(docs + "\\new.txt", FileMode.Create, FileAccess.Write)))
                {
                    writer.Write("written by the desktop");
                }
                using (StreamReader reader = new StreamReader(fileSystem.OpenFile(docs + "\\new.txt", FileMode.Open, FileAccess.Read)))
                {
                    Assert.Equal("written by the desktop", reader.ReadToEnd());
                }
                // Truncate with a shorter text checks that the old, longer content is cut rather
                // than overwritten in part; without truncation the read would still show the tail
                // of "written by the desktop".
                using (StreamWriter writer = new StreamWriter(fileSystem.OpenFile(docs + "\\new.txt", FileMode.Truncate, FileAccess.Write)))
                {
                    writer.Write("rewritten");
                }
                using (StreamReader reader = new StreamReader(fileSystem.OpenFile(docs + "\\new.txt", FileMode.Open, FileAccess.Read)))
                {
                    Assert.Equal("rewritten", reader.ReadToEnd());
                }
                // The file written through the device file system must also appear in the matching
                // host folder.
                Assert.True(File.Exists(Path.Combine(standIn.Root, "files", "store", "docs", "new.txt")));
            }
        }

        [Fact]
        public void Backup_OfTwoDatabases_IsRestoredFromItsImage()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                string image = Path.Combine(standIn.Root, "device.ipd");
                using (IBackupRestoreDeviceService service = standIn.Device.BackupRestoreService(StandInDevice.Validator, null))
                {
                    IDeviceDatabaseList databases = service.DeviceDatabases();
                    // Both databases are backed up: Address Book with 1 record and Calendar with
                    // 2, which gives the 3 records checked in the image.
                    IBackupRestoreResults backup = service.BackupDevice(databases.Values.ToList(), false, image);
                    Assert.False(backup.HasErrors);

                    IBackupFile file = BackupFileLoader.Load(image);
                    Assert.Equal(3u, file.TotalRecords);
                    Assert.Equal(new[] { "Address Book", "Calendar" }, file.Databases.Keys.OrderBy(k => k).ToArray());

                    // The database list is fetched again after each step, because the counts are
                    // read from a fresh listing rather than from the earlier one.
                    service.ClearDeviceDatabase(databases["Calendar"]);
                    Assert.Equal(0u, service.DeviceDatabases()["Calendar"].NumRecords);

                    Assert.False(service.RestoreDevice(false, image).HasErrors);
                    Assert.Equal(2u, service.DeviceDatabases()["Calendar"].NumRecords);
                }
            }
        }

        [Fact]
        public void EncryptedBackup_OpensOnlyWithItsPassword()
        {
            using (StandInDevice standIn = new StandInDevice())
            {
                string image = Path.Combine(standIn.Root, "secret.ipd");
                using (IBackupRestoreDeviceService service = standIn.Device.BackupRestoreService(StandInDevice.Validator, null))
                {
                    service.EncryptedBackupDevice(false, image, Secure("right"));

                    // A wrong password fails with InternalError both through the service and when
                    // the image is loaded directly; the right password then restores without
                    // errors.
                    BackupRestoreException wrong = Assert.Throws<BackupRestoreException>(() => service.EncryptedRestoreDevice(false, image, Secure("wrong")));
                    Assert.Equal(BackupRestoreErrorCode.InternalError, wrong.ErrorCode);
                    Assert.Equal(BackupRestoreErrorCode.InternalError, Assert.Throws<BackupRestoreException>(() => BackupFileLoader.Load(image).Load(Secure("wrong"))).ErrorCode);
                    Assert.False(service.EncryptedRestoreDevice(false, image, Secure("right")).HasErrors);
                }
            }
        }

        /// <summary>
        /// Builds the SecureString that the encrypted backup calls take, one character at a time.
        /// </summary>
        private static System.Security.SecureString Secure(string text)
        {
            System.Security.SecureString secure = new System.Security.SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }
    }
}
