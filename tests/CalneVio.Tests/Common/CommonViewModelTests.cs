/*
 * Covers two pieces of the shared view model layer. The first is a discovery screen which, once
 * suppressed for a session, shows again after its controller is reset. It needs a container
 * holding a configuration manager, a configuration service backed by a temp folder, and a main
 * window view model. The second checks that setting the action detail properties of the blocking
 * progress view model raises change notifications in order.
 */
using System.Collections.Generic;
using System.IO;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Configuration;
using CalneVio.Tests.Services;
using Microsoft.Practices.Unity;
using Torrora.Common.Filesystem;
using Xunit;

namespace CalneVio.Tests.Common
{
    public class CommonViewModelTests
    {
        private class Feature : FeatureViewModelBase
        {
        }

        private class Discovery : DiscoveryScreenViewModelBase
        {
            /// <summary>
            /// Passes a bare feature view model, the name "Feature" and the setting name used to
            /// remember whether to show the screen.
            /// </summary>
            public Discovery(IUnityContainer container)
                : base(container, new Feature(), "Feature", "ShowFeatureDiscoveryScreen")
            {
                // The controller is built around this view model after the base constructor runs.
                Controller = new CalneVio.Common.Controllers.DiscoveryScreenController(this);
            }
        }

        [Fact]
        public void ResetShowsTheDiscoveryScreenAgainInANewSession()
        {
            string folder = TempFolderFileSystem.CreateFolder();
            var manager = new ConfigurationManager();
            var container = new UnityContainer();
            container.RegisterInstance(manager);
            container.RegisterInstance(new ConfigurationService(manager, new FolderPath(folder)));
            container.RegisterInstance(new MainWindowViewModel());
            var discovery = new Discovery(container);
            discovery.Initialize();
            discovery.SuppressDiscoveryScreenForCurrentSession();

            // Reset undoes the session suppression, so the screen is shown again.
            discovery.Controller.Reset();

            Assert.True(discovery.ShowDiscoveryScreen);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SettingActionDetailsRaisesTheirChanges()
        {
            // Built with both constructor arguments null, which is enough for property
            // notifications.
            var viewModel = new BlockingDeviceProgressContentViewModel(null, null);
            var changed = new List<string>();
            viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            viewModel.ActionDetailsHeader = "Version 2";
            viewModel.ActionDetailsHtml = "<p>Fixes</p>";

            // One notification per property, in the order the properties were set.
            Assert.Equal(new[] { "ActionDetailsHeader", "ActionDetailsHtml" }, changed);
        }
    }
}
