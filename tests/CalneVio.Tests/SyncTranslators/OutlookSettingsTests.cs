using System;
using System.IO;
using System.Threading;
using iAnywhere.SyncApi;
using iAnywhere.SyncApi.Configuration;
using iAnywhere.SyncApi.Contracts;
using iAnywhere.SyncApi.Translators.MSOL;
using Microsoft.Win32;
using IRXCPCSyncInvokeAssemblyInteractionInfo = NorriRix.IRXCPCSyncInvokeAssemblyInteractionInfo;
using Xunit;

namespace CalneVio.Tests.SyncTranslators
{
    /// <summary>The Sync API is one engine per process: these tests run alone, after the parallel ones.</summary>
    [CollectionDefinition("PC sync engine", DisableParallelization = true)]
    public class PcSyncEngineCollection { }

    /// <summary>
    /// The Outlook settings layer (iAnywhere.SyncApi.Translators.MSOL) and the preference-group bases (iAnywhere.SyncApi.Configuration) on the PC sync engine
    /// stand-in, each test on its own STA thread as the Sync API requires.
    /// </summary>
    [Collection("PC sync engine")]
    public class OutlookSettingsTests
    {
        /// <summary>Runs the job on the started engine, as SyncApiTests does.</summary>
        private static void OnEngine(Action job)
        {
            CalneVio.Tests.SyncApi.SyncApiTests.OnEngine(job);
        }

        /// <summary>The engine's request for a translator interaction (what OnInvokeAssemblyInteraction hands over).</summary>
        private class EngineInteraction : IRXCPCSyncInvokeAssemblyInteractionInfo
        {
            public string ModuleId { get { return "MSOL"; } }
            public string ModulePath { get { return ""; } }
            public string ClassId { get { return "DataSource"; } }
            public string MethodId { get { return ""; } }
            public object ConstructorParam1 { get { return null; } }
            public object ConstructorParam2 { get { return null; } }
            public object ConstructorParam3 { get { return null; } }
            public object ConstructorParam4 { get { return null; } }
            public object MethodParam1 { get; set; }
            public object MethodParam2 { get; set; }
            public object MethodParam3 { get; set; }
            public object MethodParam4 { get; set; }
            public int ReturnValue { get; set; }
        }

        [Fact]
        public void SavingAnInteractionGroupReleasesTheEngineWithSaveChanges()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Contacts);
                var group = new OutlookDatasourcePreferenceGroup();
                group.Initialize(SyncAPI.ActiveProfile.Id, contract.ContractId, contract.OtherSyncAppId);
                var info = new InvokeAssemblyInteractionInfo(new EngineInteraction());
                var done = new ManualResetEvent(false);
                var interaction = new InteractionDecorator(group, new BeginInteractionEventArgs("MSOL", "DataSource", done, ref info));

                interaction.SavePreferenceGroup();

                Assert.True(done.WaitOne(0));
                Assert.Equal(SyncEventReturn.SaveChanges, info.ReturnValue);
                // No folder selection was validated, so the Outlook group saved nothing.
                Assert.Equal(26065, SyncAPI.Error.Code);
            });
        }

        [Fact]
        public void OutlookProfileChosenForAContractIsStoredOnItsOutlookSide()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "Handheld"));
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Calendar);
                int profileId = SyncAPI.ActiveProfile.Id;

                new MSOLDatasourceProvider(profileId, contract.ContractId, contract.OtherSyncAppId).SetSelectedOutlookProfile("Outlook Work");

                var reread = new MSOLDatasourceProvider(profileId, contract.ContractId, contract.OtherSyncAppId);
                Assert.Equal("Outlook Work", reread.GetOtherSubSelection());
                Assert.True(string.IsNullOrEmpty(reread.GetDefaultSubSelection()));
                // The change asks the engine for a full sync: the contract read back from the engine still has it.
                SyncObject.Instance.ResetTranslatorsInternal();
                Assert.True(SyncAPI.ActiveProfile.GetContract(SyncAppType.Calendar).FullSync);
            });
        }

        [Fact]
        public void OutlookProfileNameAlreadySetOnTheOutlookSideIsNotSetAgain()
        {
            OnEngine(() =>
            {
                Assert.Equal(0, SyncObject.Instance.CreateProfile("Work", "MSOL"));
                Contract contract = SyncAPI.ActiveProfile.GetContract(SyncAppType.Calendar);
                var profileProvider = new MSOLProfileProvider(SyncAPI.ActiveProfile.Id);
                Assert.Equal(0, profileProvider.SetOutlookProfileName("Outlook"));

                Assert.Equal(ErrorID.ERR_CannotChangeOutlookProfileName, profileProvider.SetOutlookProfileName("Work"));
                var reread = new MSOLDatasourceProvider(SyncAPI.ActiveProfile.Id, contract.ContractId, contract.OtherSyncAppId);
                Assert.Equal("Outlook", reread.GetOtherSubSelection());
            });
        }
    }
}
