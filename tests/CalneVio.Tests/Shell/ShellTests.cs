/*
 * Exercises Shell logic with WPF left out: the device password prompt, the tray application's
 * window-state requests, minimizing to the tray, loading modules from a folder, and storing
 * application options. Each test fills a fresh UnityContainer with real configuration objects over
 * a temp folder, plus recording or InterfaceDouble fakes. OpenOptions also sets the static
 * DesktopApplication.Resolver before building the view model, whose constructor takes no
 * arguments. Tests that write to the current user's registry remove those keys in finally blocks.
 * The AutoUpdate collection keeps xUnit from running these tests in parallel with other tests in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using CalneVio.Common;
using CalneVio.Common.Commands;
using CalneVio.Common.Events;
using CalneVio.Services.Configuration;
using CalneVio.Services.Device;
using CalneVio.Services.DeviceManager;
using CalneVio.Services.Interfaces;
using CalneVio.Services.Native.LaunchAgent;
using CalneVio.Services.WindowState;
using CalneVio.Shell;
using CalneVio.Shell.Model;
using CalneVio.Shell.ViewModel;
using CalneVio.Tests.Services;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Shell
{
    /// <summary>The Shell's jobs below its WPF windows.</summary>
    [Collection("AutoUpdate")]
    public class ShellTests
    {
        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        private static IDevice Device()
        {
            // Only PIN (a uint) and DeviceClass are answered, so reading any other IDevice member
            // during the prompt fails the test with NotSupportedException.
            return InterfaceDouble<IDevice>.With(new Dictionary<string, object>
            {
                { "PIN", 0x2A3B4C5Du }, { "DeviceClass", DeviceClassType.Handheld }
            });
        }

        [Fact]
        public void PasswordPrompter_AnswersWithThePromptsPassword_AndRefusesAnEmptyOne()
        {
            SecureString typed = Secure("s3cret");
            // The delegate receives the prompt's view model, fills in the password and returns
            // true as the dialog result.
            IDevicePasswordProvider prompter = DevicePasswordPrompter.WithPrompt(viewModel =>
            {
                // The attempts count passed to PasswordRequired (2) must reach the view model
                // unchanged.
                Assert.Equal(2u, viewModel.RemainingAttempts);
                viewModel.Password = typed;
                return true;
            });
            SecureString password = null;
            Assert.True(prompter.PasswordRequired(Device(), null, 2, 10, ref password));
            // The ref argument receives the very SecureString instance the prompt set.
            Assert.Same(typed, password);

            IDevicePasswordProvider empty = DevicePasswordPrompter.WithPrompt(viewModel => { viewModel.Password = new SecureString(); return true; });
            SecureString none = null;
            // An empty SecureString counts as no answer: the call returns false and the ref
            // argument stays null.
            Assert.False(empty.PasswordRequired(Device(), null, 2, 10, ref none));
            Assert.Null(none);
        }

        private sealed class RecordingWindowStateService : IWindowStateService
        {
            /// <summary>
            /// Requests keeps every state in the order it was asked for, so a test can compare the
            /// whole sequence.
            /// </summary>
            public readonly List<DesktopWindowState> Requests = new List<DesktopWindowState>();

            public void RequestWindowStateChange(DesktopWindowState requestedState)
            {
                Requests.Add(requestedState);
            }

            public DesktopWindowState CurrentWindowState { get; set; }
        }

        [Fact]
        public void TrayApplication_PassesTheHelpersRequestToTheWindowStateService()
        {
            var container = new UnityContainer();
            var windowState = new RecordingWindowStateService();
            container.RegisterInstance<IWindowStateService>(windowState);
            IDesktopChannel channel = new DesktopHelperTrayApplication(new RegionManager(), container);

            // Each desktop request is translated before it reaches the service: Exiting becomes
            // Close, and Showing becomes Normal.
            channel.RequestWindowStateChange(DesktopWindowState.Exiting);
            channel.RequestWindowStateChange(DesktopWindowState.Showing);

            Assert.Equal(new[] { DesktopWindowState.Close, DesktopWindowState.Normal }, windowState.Requests.ToArray());
        }

        [Fact]
        public void MinimizingGoesToTheTray_OnlyWithTheMinimizeToTrayOption()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            try
            {
                var container = new UnityContainer();
                var windowState = new RecordingWindowStateService();
                var configuration = new ConfigurationService(new ConfigurationManager(), new FolderPath(folder));
                container.RegisterInstance<IWindowStateService>(windowState);
                container.RegisterInstance(configuration);
                container.RegisterInstance<IEventAggregator>(new EventAggregator());
                var trayApplication = new DesktopHelperTrayApplication(new RegionManager(), container);
                // The handler is registered first; the pipe host after it needs Windows' named pipes.
                try { trayApplication.InitializeApplication(); } catch (Exception) { }

                // With MinimizeToTray not yet stored, minimizing must not ask for any window-state
                // change.
                InternalCommands.ApplicationMinimizedCommand.Execute(null);
                Assert.Empty(windowState.Requests);

                ConfigurationManager options = configuration.ConfigurationManager;
                // LoadOrCreate returns the existing section or setting or creates it with the
                // given default (false here); it is then set to true. The next minimize sees the
                // new value without any reload.
                options.LoadOrCreateConfigurationSetting(options.LoadOrCreateConfigurationSection(options.UserConfiguration, "ApplicationOptions"), "MinimizeToTray", false).SetValue(true);
                InternalCommands.ApplicationMinimizedCommand.Execute(null);
                Assert.Equal(new[] { DesktopWindowState.Tray }, windowState.Requests.ToArray());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ModuleCatalog_LoadsAModuleFromItsFolder_WhoseTypesThenResolveByAssemblyQualifiedName()
        {
            // Climbs five levels from the test's output folder to the CalneVio.IPModem project's
            // Debug net48 output, so that project must already be built.
            string built = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "CalneVio.IPModem", "bin", "Debug", "net48");
            string modules = TempFolderFileSystem.CreateFolder();
            try
            {
                // The module assembly is copied together with three other assemblies, so all four
                // sit side by side in the folder the catalog scans.
                foreach (string module in new[] { "CalneVio.IPModem", "CalneVio.Services.DeviceManager", "CalneVio.Services.PolicyManager", "DesktopServicesDevice" })
                {
                    File.Copy(Path.Combine(built, module + ".dll"), Path.Combine(modules, module + ".dll"));
                }
                // Initialize scans ModulePath for module assemblies; the IPModem module must be
                // among those found.
                var catalog = new DirectoryModuleCatalog { ModulePath = modules };
                catalog.Initialize();
                Assert.Contains(catalog.Modules, module => module.ModuleName == "CalneVio.IPModem");

                // As WizardNode.GetContent names its page types (its WizardWindow parameter is WPF, which Mono lacks).
                Assert.NotNull(Type.GetType("CalneVio.IPModem.ViewModel.IPModemMainViewModel, CalneVio.IPModem"));
            }
            finally
            {
                Directory.Delete(modules, true);
            }
        }

        private static ApplicationOptionsViewModel OpenOptions(string settingsFolder)
        {
            var container = new UnityContainer();
            container.RegisterInstance(new ConfigurationService(new ConfigurationManager(), new FolderPath(settingsFolder)));
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            // CurrentDevice answers null, so the options open with no device connected.
            container.RegisterInstance(InterfaceDouble<IDeviceManager>.With(new Dictionary<string, object> { { "CurrentDevice", null } }));
            var regions = new RegionManager();
            regions.Regions.Add(new Region { Name = "ToolsMenu" });
            container.RegisterInstance<IRegionManager>(regions);
            DesktopApplication.Resolver = container;
            return new ApplicationOptionsViewModel();
        }

        [Fact]
        public void FirstLaunchAutoUpdateChoice_IsWhatTheOptionsAndTheUpdaterReadBack()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            try
            {
                OpenOptions(folder);
                // The first-launch window is WPF: its view model is built as its constructor does, without the window.
                var firstLaunch = (FirstLaunchOptionsViewModel)FormatterServices.GetUninitializedObject(typeof(FirstLaunchOptionsViewModel));
                var configService = DesktopApplication.Resolver.Resolve<ConfigurationService>();
                Set(firstLaunch, "_container", DesktopApplication.Resolver);
                Set(firstLaunch, "_configService", configService);
                Set(firstLaunch, "_configManager", configService.ConfigurationManager);
                Set(firstLaunch, "_configEvent", DesktopApplication.Resolver.Resolve<IEventAggregator>().GetEvent<ConfigurationEvent>());
                Invoke(firstLaunch, "LoadSettings");
                firstLaunch.AutoUpdateEnabled = false;
                // WindowClosing is called with a null sender and a fresh CancelEventArgs; the
                // reopened options and the updater's registry key show the choice was stored.
                Invoke(firstLaunch, "WindowClosing", null, new CancelEventArgs());

                // A new view model over the same folder reads false, so the choice was stored and
                // not just held in memory.
                Assert.False(OpenOptions(folder).AutoUpdateEnabled);
                // CalneVio.AutoUpdate.exe's App reads the choice from this key.
                using (RegistryKey updater = Registry.CurrentUser.OpenSubKey(CalneVio.Common.Constants.RegistryPaths.AutoUpdateSettingsPath))
                    Assert.Equal("False", updater.GetValue("AutoUpdateEnabled"));
            }
            finally
            {
                // Both keys are removed whether or not the test wrote them; passing false stops
                // DeleteSubKeyTree from throwing when a key is absent.
                Registry.CurrentUser.DeleteSubKeyTree(LaunchAgent.RegistrationKey, false);
                Registry.CurrentUser.DeleteSubKeyTree(CalneVio.Common.Constants.RegistryPaths.AutoUpdateSettingsPath, false);
                Directory.Delete(folder, true);
            }
        }

        private static void Set(object target, string field, object value)
        {
            // If no private instance field has that name, GetField returns null and the call
            // throws NullReferenceException, which fails the test.
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static void Invoke(object target, string method, params object[] args)
        {
            // A call with no arguments passes null, which MethodInfo.Invoke accepts for a method
            // without parameters.
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args.Length == 0 ? null : args);
        }

        [Fact]
        public void ApplicationOptions_OkStoresTheSettings_CancelDropsThem()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            try
            {
                ApplicationOptionsViewModel options = OpenOptions(folder);
                options.MinimizeToTray = true;
                options.PromptBluetoothConnection = false;
                options.AutoUpdateEnabled = false;
                options.LaunchDesktopOnDeviceConnect = true;
                // OK must store all four changes, which the reopened view model then reads back.
                options.OkCommand.Execute(null);

                ApplicationOptionsViewModel reopened = OpenOptions(folder);
                Assert.True(reopened.MinimizeToTray);
                Assert.False(reopened.PromptBluetoothConnection);
                Assert.False(reopened.AutoUpdateEnabled);
                Assert.True(reopened.LaunchDesktopOnDeviceConnect);

                reopened.MinimizeToTray = false;
                // Cancel discards the change, so the next open still finds MinimizeToTray true.
                reopened.CancelCommand.Execute(null);
                Assert.True(OpenOptions(folder).MinimizeToTray);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(LaunchAgent.RegistrationKey, false);
                Registry.CurrentUser.DeleteSubKeyTree(CalneVio.Common.Constants.RegistryPaths.AutoUpdateSettingsPath, false);
                Directory.Delete(folder, true);
            }
        }
    }
}
