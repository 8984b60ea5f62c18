using CalneVio.AppManagement.ViewModel;
using CalneVio.Services.Device.SoftwareLoading;
using Xunit;

namespace CalneVio.Tests.AppManagement
{
    /// <summary>
    /// The application screen's steps below its WPF views. MainViewModel builds its views when made, the tree list
    /// and loader handler need it, and the progress and memory bar view models hold WPF views and brushes, so
    /// loading from the device, applying changes and the memory bar run on Windows only.
    /// </summary>
    public class AppManagementTests
    {
        [Fact]
        public void MarkingAnApp_OffersUndoUntilItIsBackToItsDeviceState()
        {
            ApplicationViewModel marked = null;
            var app = new ApplicationViewModel { IsEnable = true, ActionCache = UpdateAction.Install, IsSelectedCache = false };
            app.DoActionDelegate = a => marked = a;

            app.ActionCommand.Execute(null);
            app.IsSelected = true;
            Assert.Same(app, marked);
            Assert.True(app.AppAction.IsSelected && app.AppAction.IsUndo);
            Assert.Equal(UpdateAction.Install, app.AppAction.Action);

            app.IsSelected = false;
            Assert.False(app.AppAction.IsUndo);
        }
    }
}
