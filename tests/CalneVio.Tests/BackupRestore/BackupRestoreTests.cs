/*
 * Tests CalneVio.BackupRestore's category choice against the device service of a StandInDevice,
 * and tests that BackupSettings are kept through ConfigurationService. Each device test opens a
 * fresh StandInDevice and disposes the service and the device when it ends. The NativeDevice
 * collection keeps these tests from running in parallel with the rest of that collection. The
 * restore tests first write a full backup image into the device root and load it with
 * BackupFileLoader, so that backup must succeed before restore info can be built from the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalneVio.BackupRestore;
using CalneVio.BackupRestore.Model;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.Device.BackupRestore;
using CalneVio.Services.Device.DeviceReboot;
using CalneVio.Tests.DeviceImpl;
using CalneVio.Tests.Services;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.BackupRestore
{
    /// <summary>
    /// CalneVio.BackupRestore's category choice for backups and restores, run against DesktopServicesDevice on the native-device stand-in. The operations
    /// around them (progress, device event handler, dialogs) hold WPF types and run on Windows only.
    /// </summary>
    [Collection("NativeDevice")]
    public class BackupRestoreTests
    {
        [Fact]
        public void DeviceSwitchBackup_OfTheChosenCategory_WritesOnlyItToTheImage()
        {
            using (StandInDevice standIn = new StandInDevice())
            using (IBackupRestoreDeviceService service = standIn.Device.BackupRestoreService(StandInDevice.Validator, null))
            {
                // GetDatabasesForBackup narrows the device's databases to the named categories.
                // The expected total is the figure fixed for Calendar on StandInDevice, and the
                // restore test below expects the same figure.
                SwitchOperation.SwitchCategoryList chosen = SwitchOperation.GetDatabasesForBackup(service.DeviceDatabases(), new List<string> { "Calendar" });
                Assert.Equal(34UL, chosen.TotalSize);

                string image = Path.Combine(standIn.Root, "switch.ipd");
                Assert.False(service.BackupDevice(chosen.Categories, false, image).HasErrors);
                // Reading the image back shows that the choice reached the file: its keys must be
                // exactly Calendar, so any extra category written fails here.
                Assert.Equal(new[] { "Calendar" }, BackupFileLoader.Load(image).Databases.Keys.ToArray());
            }
        }

        [Fact]
        public void Restore_OfTheChosenCategory_BringsBackOnlyItsRecords()
        {
            using (StandInDevice standIn = new StandInDevice())
            using (IBackupRestoreDeviceService service = standIn.Device.BackupRestoreService(StandInDevice.Validator, null))
            {
                string image = Path.Combine(standIn.Root, "device.ipd");
                // A backup of every database gives the image that the restore draws on. Both
                // categories are then cleared, so only records brought back from the image can
                // reappear.
                service.BackupDevice(service.DeviceDatabases().Values.ToList(), false, image);
                service.ClearDeviceDatabase(service.DeviceDatabases()["Calendar"]);
                service.ClearDeviceDatabase(service.DeviceDatabases()["Address Book"]);

                IBackupFile file = BackupFileLoader.Load(image);
                // The backup's databases are the source list and the live device's are the target.
                // The name list limits the restore to Calendar. The last two arguments are a fixed
                // version string and the device version stored in the file.
                RestoreOperation.RestoreInfo info = RestoreOperation.GetRestoreInfo(new DeviceCategoryList(file.Databases),
                    new DeviceCategoryList(service.DeviceDatabases(), null), new List<string> { "Calendar" }, "6.0.0.706", file.DeviceVersion);
                Assert.Equal(34UL, info.TotalSize);
                // RestoreDevice takes the reboot service by ref, so the variable must be declared
                // first.
                IDeviceRebootService reboot = null;
                Assert.False(service.RestoreDevice(info.GetFlatDatabaseList(file.Databases), null, image, null, ref reboot).HasErrors);

                // Calendar comes back with 2 records. Address Book was cleared but not chosen, so
                // it stays at 0.
                Assert.Equal(2u, service.DeviceDatabases()["Calendar"].NumRecords);
                Assert.Equal(0u, service.DeviceDatabases()["Address Book"].NumRecords);
            }
        }

        [Fact]
        public void RestoreInfo_LeavesOutACategoryInError_AndNamesItInTheMessage()
        {
            using (StandInDevice standIn = new StandInDevice())
            using (IBackupRestoreDeviceService service = standIn.Device.BackupRestoreService(StandInDevice.Validator, null))
            {
                string image = Path.Combine(standIn.Root, "device.ipd");
                service.BackupDevice(service.DeviceDatabases().Values.ToList(), false, image);
                IBackupFile file = BackupFileLoader.Load(image);
                // Only the loaded file's copy is marked policy-disallowed, and this happens before
                // GetRestoreInfo reads it; the device is left as it was.
                file.Databases["Calendar"].State = CategoryState.PolicyDisallowed;

                // No name list is passed here, and Address Book is still kept.
                RestoreOperation.RestoreInfo info = RestoreOperation.GetRestoreInfo(new DeviceCategoryList(file.Databases),
                    new DeviceCategoryList(service.DeviceDatabases(), null), null, "6.0.0.706", file.DeviceVersion);
                // The errors are formatted for the restore context before the full message is
                // read. That message must be the policy text, a blank line, then the category name
                // indented by four spaces.
                info.Errors.FormatErrors(ErrorFormatContext.Restore);

                Assert.Equal(new[] { "Address Book" }, info.Categories.Select(c => c.Category.Name).ToArray());
                Assert.Equal(CalneVio.BackupRestore.Resources.Language.CategoryPolicyDisallowed + "\n\n    Calendar", info.Errors.FormatFullMessage());
            }
        }

        [Fact]
        public void BackupSettings_ChosenCategoriesAndBinaries_SurviveARestart()
        {
            // Settings go to a fresh temporary folder, and a second ConfigurationService over that
            // folder plays the restart.
            string folder = TempFolderFileSystem.CreateFolder();
            ConfigurationService service = new ConfigurationService(new ConfigurationManager(), new FolderPath(folder));
            ConfigurationManager manager = service.ConfigurationManager;
            BackupSettings settings = new BackupSettings(service, manager.LoadOrCreateConfigurationSection(manager.DeviceConfiguration, "BackupRestore"));
            // With nothing stored, the selected set holds four default categories; it is sorted
            // because a set has no fixed order.
            Assert.Equal(new[] { "app", "eapp", "esettings", "settings" }, settings.GetSelectedCategoriesSet().OrderBy(c => c).ToArray());

            // No save call follows: the test expects these setters alone to leave the values where
            // a new service's LoadConfiguration finds them.
            settings.SetSelectedCategories(new List<string> { "Calendar", "Address Book" });
            settings.IncludeBinary = true;

            ConfigurationService restarted = new ConfigurationService(new ConfigurationManager(), new FolderPath(folder));
            restarted.LoadConfiguration();
            manager = restarted.ConfigurationManager;
            settings = new BackupSettings(restarted, manager.LoadOrCreateConfigurationSection(manager.DeviceConfiguration, "BackupRestore"));
            Assert.True(settings.IncludeBinary);
            Assert.Equal(new[] { "Address Book", "Calendar" }, settings.GetSelectedCategoriesSet().OrderBy(c => c).ToArray());
            // The folder is deleted only when every assertion has passed; a failure leaves it
            // behind.
            Directory.Delete(folder, true);
        }

        // No test of the "don't show again" choice (MessageViewModel.NotShowAgain) read back by its callers
        // (BackupRestoreMainViewModel's backup over Bluetooth, BackupRestoreMediaCardEventHandler.PromptHandleFileOverwrite):
        // MessageViewModel cannot be made under Mono. Its field _view is a MessageView, a WPF Window, so loading the class
        // throws TypeLoadException (PresentationFramework is missing); the callers read the choice only after ShowView has
        // shown that window modally, and PromptHandleFileOverwrite takes a Window.
    }
}
