using System;
using System.Security;
using System.Windows;
using CalneVio.Services.Device;
using CalneVio.Services.Interfaces;
using CalneVio.Shell.ViewModel;
using CalneVio.Shell.Views;

namespace CalneVio.Shell.Model
{
    /// <summary>
    /// Asks the user for a locked device's password. The device manager asks it (as IDevicePasswordProvider) when
    /// its password cache has no answer; requests come on device threads, and the prompt window is shown on the main
    /// window's thread.
    /// </summary>
    internal class DevicePasswordPrompter : IDevicePasswordPrompter, IDevicePasswordProvider
    {
        private readonly Func<PasswordPromptViewModel, bool> _showPrompt;

        public DevicePasswordPrompter(Window owner)
            : this(viewModel => ShowPromptWindow(owner, viewModel))
        {
        }

        private DevicePasswordPrompter(Func<PasswordPromptViewModel, bool> showPrompt)
        {
            _showPrompt = showPrompt;
        }

        /// <param name="showPrompt">Shows the prompt for the view model; true when the user confirmed it.</param>
        internal static DevicePasswordPrompter WithPrompt(Func<PasswordPromptViewModel, bool> showPrompt)
        {
            return new DevicePasswordPrompter(showPrompt);
        }

        /// <summary>
        /// True with the entered password; false when the user cancelled or entered nothing.
        /// </summary>
        public bool PasswordRequired(object device, IDevicePasswordRequestContext context, uint attemptsLeft, uint maxAttempts, ref SecureString password)
        {
            var viewModel = new PasswordPromptViewModel((IDevice)device, attemptsLeft, maxAttempts);
            if (!_showPrompt(viewModel) || viewModel.Password == null || viewModel.Password.Length == 0)
            {
                return false;
            }

            password = viewModel.Password;
            return true;
        }

        /// <summary>
        /// Tells the user to unlock the device on the device itself; closing the prompt cancels the request.
        /// </summary>
        public void UnlockOnDeviceRequired(object device, IDeviceUnlockRequestContext context)
        {
            _showPrompt(new PasswordPromptViewModel((IDevice)device, PasswordState.UnlockOnDevice));
            if (context != null && context.RequestValid)
            {
                context.Cancel();
            }
        }

        /// <summary>
        /// The prompter keeps no passwords; the device manager's cache does.
        /// </summary>
        public bool GetCachedPassword(object device, ref SecureString password)
        {
            return false;
        }

        private static bool ShowPromptWindow(Window owner, PasswordPromptViewModel viewModel)
        {
            bool accepted = false;
            owner.Dispatcher.Invoke(new Action(() =>
            {
                var window = new PasswordPromptWindow(viewModel) { DataContext = viewModel };
                if (owner.IsLoaded)
                {
                    window.Owner = owner;
                }
                accepted = window.ShowDialog() == true;
            }));
            return accepted;
        }
    }
}
