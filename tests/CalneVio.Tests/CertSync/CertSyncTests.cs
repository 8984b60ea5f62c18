/*
 * Runs the certificate sync library against one certificate record built in memory, with a
 * per-test data folder and HKCU key. Records enter through the key store cache, then are listed
 * through a filter, and changes come back as sync actions that carry a database id, an action type
 * and a record. Separate preference and server objects change what is listed and what is synced
 * without being passed to the library. Other tests cover the properties and password prompt view
 * models and the user option that turns the feature on.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using CalneVio.CertSync;
using CalneVio.CertSync.Model;
using CalneVio.CertSync.Resources;
using CalneVio.CertSync.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device.DatabaseAPI;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.CertSync
{
    public class CertSyncTests
    {
        /// <summary>A self-signed certificate (CN=Ada Lovelace, ada@example.com).</summary>
        private static readonly byte[] AdaCertificate = Convert.FromBase64String(
            "MIICSjCCAbOgAwIBAgIUYl+Am4cRpt0P/47AmFZTYoaw1rQwDQYJKoZIhvcNAQELBQAwNzEVMBMGA1UEAwwMQWRhIExvdmVsYWNlMR4wHAYJKoZIhvcNAQkBFg9hZGFAZXhhbXBsZS5jb20wHhcNMjYxMjEzMTYzODA0WhcNMzYxMjEwMTYzODA0WjA3MRUwEwYDVQQDDAxBZGEgTG92ZWxhY2UxHjAcBgkqhkiG9w0BCQEWD2FkYUBleGFtcGxlLmNvbTCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEA8N34P0T3I7EifLEbk6s/bmaPkCuT5rkMnAy0w9oyKWQgLYoTZyE4/bPPqM2HcfpbpgF1mLb7A4mSODIZ1kWxnkcRh4noPiDS+jACCHw8yqUyOHTlYF37oehTczAmNY/LbPWhwVd1v+8Oy/CXFyRMJsNHOrCdgObL/ynTi+mUe8kCAwEAAaNTMFEwHQYDVR0OBBYEFEVvD/KylyksdAeJhg3aKlJOKejWMB8GA1UdIwQYMBaAFEVvD/KylyksdAeJhg3aKlJOKejWMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAF4WvyF9sWl4h8l1FNeSDLzdPttqGROLA8IZVifisF77mKbU8jTnbbePRMSPPVfhX8idvxG9RdVO1CePJmi46mvsoeb6i5WYuke3IM6UjX08TgM0w05CcTPEoWDeUSQR5WFw17w25NTV4ZVrEKi+MnV308k15ALIam6hQ3Doepww=");

        private static ICertSyncLib NewLib(out string folder, out string key)
        {
            // Unique folder and key per call, so tests do not share cached certificates or
            // servers.
            folder = Path.Combine(Path.GetTempPath(), "certsync-" + Guid.NewGuid().ToString("N"));
            key = @"Software\CalneVio.Tests\" + Guid.NewGuid().ToString("N");
            return new ICertSyncLib(folder, key);
        }

        /// <summary>A device key store record holding Ada's certificate under the label "Ada's mail".</summary>
        private static IDatabaseRecord AdaRecord(uint uid)
        {
            IDatabaseRecord record = DatabaseFactory.CreateRecord();
            record.Uid = new UniqueId(uid);
            // Field 1 holds the DER certificate bytes and field 2 the label as UTF-16 text, which
            // GetCertificates exposes as Label.
            record.AddField(new FieldTag(1), AdaCertificate);
            record.AddField(new FieldTag(2), Encoding.Unicode.GetBytes("Ada's mail"));
            return record;
        }

        [Fact]
        public void CertificateUncheckedInTheListIsDeletedFromTheDeviceKeyStore()
        {
            string folder, key;
            ICertSyncLib lib = NewLib(out folder, out key);
            // The record is passed in as the device's key store contents.
            lib.FromDevice_KeyStoreCache(new[] { AdaRecord(77u) }, 1);

            int count = 0;
            ICertificate ada = lib.GetCertificates((int)CertificateFilterType.FilterRoot, ref count).Single(c => c.Label == "Ada's mail");
            // A certificate that came from the device is listed checked, and its e-mail address is
            // read from the certificate itself.
            Assert.True(ada.IsChecked);
            Assert.Equal("ada@example.com", ada.FirstAssociatedEmail);
            ada.IsChecked = false;
            // Unchecking a device certificate marks it for deletion from the device rather than
            // removing it at once.
            Assert.True(ada.IsMarkedForDeletionFromDevice());

            ArrayList actions = lib.toDevice_SynchronizeCertificates();
            // The sync yields exactly one action, a delete in the handheld key store for record
            // UID 77.
            ISyncAction delete = (ISyncAction)Assert.Single(actions);
            Assert.Equal(CertSyncConstants.HandheldKeyStore, delete.getDatabaseId());
            Assert.Equal((int)SyncActionType.Del, delete.GetActionType());
            Assert.Equal(77u, delete.GetDatabaseRecord().Uid.GetValueAsLong());
            // After the success callback and cleanup, the certificate is no longer listed.
            delete.SyncActionCertificateCallbackSuccess();
            delete.CleanSyncAction();
            Assert.DoesNotContain(lib.GetCertificates((int)CertificateFilterType.FilterRoot, ref count), c => c.Label == "Ada's mail");
            lib.UnInitialize();
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void CertificateOfAUsageTheFilterLeavesOutIsNotListed()
        {
            string folder, key;
            ICertSyncLib lib = NewLib(out folder, out key);
            lib.FromDevice_KeyStoreCache(new[] { AdaRecord(79u) }, 1);
            // A separate preferences object whose usage filter changes what lib.GetCertificates
            // returns.
            var preferences = new ICertSyncPreferenceLib();
            int count = 0;

            // Ada's certificate names no usage, so only the filter's other-usage bits keep it.
            preferences.setCertificateUsageFilters((int)(CertUsageFiltersTypes.FilterSecureEmail | CertUsageFiltersTypes.FilterClientAuth));
            // With only the secure e-mail and client authentication bits set, the certificate is
            // filtered out.
            Assert.DoesNotContain(lib.GetCertificates((int)CertificateFilterType.FilterRoot, ref count), c => c.Label == "Ada's mail");
            preferences.setCertificateUsageFilters(unchecked((int)CertUsageFiltersTypes.FilterOther));
            Assert.Contains(lib.GetCertificates((int)CertificateFilterType.FilterRoot, ref count), c => c.Label == "Ada's mail");
            lib.UnInitialize();
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void SecurityLevelChosenInThePropertiesIsSavedOnOk()
        {
            string folder, key;
            ICertSyncLib lib = NewLib(out folder, out key);
            IDatabaseRecord record = AdaRecord(78u);
            // Field 3 holds the security level as a single byte, set to Low here.
            record.AddField(new FieldTag(3), new[] { (byte)SecurityLevel.Low });
            lib.FromDevice_KeyStoreCache(new[] { record }, 1);
            int count = 0;
            ICertificate ada = lib.GetCertificates((int)CertificateFilterType.FilterRoot, ref count).Single(c => c.Label == "Ada's mail");

            var properties = new CertificatePropertiesViewModel(ada);
            // The view model shows the stored level as its localized label.
            Assert.Equal(Language.SecurityLevelLow, properties.CertificatePrivateKeyUsage);
            properties.CertificatePrivateKeyUsage = properties.SecurityLevels.Single(label => label == Language.SecurityLevelHigh);
            // The chosen label is written back to the certificate only when OK runs, and it
            // becomes SecurityLevel.High.
            properties.OkButtonCommand.Execute(null);

            Assert.Equal((int)SecurityLevel.High, ada.GetSecurityLevel());
            lib.UnInitialize();
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void ServerAddedOnThePcIsKeptAndGoesToTheDeviceOptions()
        {
            string folder, key;
            ICertSyncLib lib = NewLib(out folder, out key);
            var servers = new ICertSyncServerLib();
            servers.AddLdapCertificateServer(servers.CreateLdapCertificateServer("Corp", "ldap.example.com", "o=corp", 389, 0, 0));
            // CommitServers persists the added server; the library is then shut down so the next
            // one reads it back.
            servers.CommitServers();
            lib.UnInitialize();

            lib = new ICertSyncLib(folder, key);
            servers = new ICertSyncServerLib();
            // A new library on the same folder and key, with a new server list, finds the one
            // server with its host and LDAP type.
            CertServer corp = Assert.Single(servers.getLdapCertificateServers());
            Assert.Equal("ldap.example.com", corp.Url);
            Assert.Equal((int)ServerType.LdapServer, corp.ServerType);

            // With no server records on the device, syncing yields one Add to the certificate
            // options database, with the server name "Corp" in field 2 as UTF-16.
            ISyncAction add = (ISyncAction)Assert.Single(servers.SynchronizeServers(new IDatabaseRecord[0], 0));
            Assert.Equal(CertSyncConstants.CertOptionsDatabaseName, add.getDatabaseId());
            Assert.Equal((int)SyncActionType.Add, add.GetActionType());
            Assert.Equal("Corp", Encoding.Unicode.GetString(add.GetDatabaseRecord().FindField(new FieldTag(2), false).Data));
            add.CleanSyncAction();
            lib.UnInitialize();
            // Directory.Delete throws if the folder is missing, so the test expects the commit to
            // have created it.
            Directory.Delete(folder, true);
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
        }

        [Fact]
        public void ImportPasswordPromptTakesAPasswordAtFirstAndAfterAWrongOne()
        {
            var prompt = new CertImportPasswordPromptViewModel();
            Assert.True(prompt.OKButtonEnabled);
            prompt.State = PasswordState.Mismatch;
            // OK stays enabled after a mismatched password, so the user can try again.
            Assert.True(prompt.OKButtonEnabled);
        }

        [Fact]
        public void CertSyncStaysOffUntilTheUserOptionIsSet()
        {
            var manager = new ConfigurationManager();
            var container = new UnityContainer();
            container.RegisterInstance(new ConfigurationService(manager, new FolderPath(Path.GetTempPath())));
            // With no user option saved, the feature reports off.
            Assert.False(CertSyncModel.IsCertSyncSettingEnabled(container));

            var options = manager.LoadOrCreateConfigurationSection(manager.UserConfiguration, "ApplicationOptions");
            // Creating the EnableCertSync setting with a default of false and then setting it true
            // is enough for the container-based check to report on.
            manager.LoadOrCreateConfigurationSetting(options, "EnableCertSync", false).SetValue(true);
            Assert.True(CertSyncModel.IsCertSyncSettingEnabled(container));
        }
    }
}
