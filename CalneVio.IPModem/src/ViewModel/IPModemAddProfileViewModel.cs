/*
 * Runs a modal dialog for entering a new connection profile and checks it when OK is pressed.
 * ShowView creates the view bound to this model and blocks until the view closes. OkCommand calls
 * OkExecute, which rejects a name the connection view model already holds, or an access point
 * blacklisted for the current device's vendor. In either case it shows a message and leaves the
 * dialog open. Only when both checks pass does it set DialogResult to true and close.
 */
using System.Windows;
using Microsoft.Practices.Unity;
using System.Windows.Threading;

using CalneVio.Common;
using CalneVio.Common.Dialogs;
using CalneVio.Common.Utility;
using CalneVio.Common.ViewModel;

using CalneVio.IPModem.Properties;
using CalneVio.IPModem.View;
using CalneVio.IPModem.Resources;

using CalneVio.Services.Device;
using CalneVio.Services.Device.Interfaces;
using CalneVio.Services.Device.DataModem;
using CalneVio.Services.DeviceManager;

namespace CalneVio.IPModem.ViewModel
{
    public class IPModemAddProfileViewModel : ViewModelBase
    {
        private IPModemConnectionViewModel _connectionViewModel;
        private View.IPModemAddProfileView _view;
        //Command
        public CommandBase OkCommand { get; private set; }

        public IPModemAddProfileViewModel(IPModemConnectionViewModel connectionViewModel)
        {
            _connectionViewModel = connectionViewModel;
            OkCommand = new CommandBase((p) => { OkExecute(); });
        }

        #region Public Property
        public string ProfileName { get; set; }
        public string ProfileUserName { get; set; }
        public string ProfilePassword { get; set; }
        public string ProfileAccessPoint { get; set; }
        public string ProfileAdditionalCommands { get; set; }
        #endregion

        #region private method
        internal void OkExecute()
        {
            if (_connectionViewModel.IsProfileExisted(ProfileName))
            {
                MessageDialogBox.ShowMessage(Language.IPModemMessageTitle, Language.IPModemAddProfileHeader,
                    Language.IPModemAddProfileExistedText, MessageBoxImage.Asterisk);
                return;
            }

            //check apn context
            if (!string.IsNullOrEmpty(ProfileAccessPoint) && _connectionViewModel.CurrentDevice.VendorID!=null)
            {
                // The null test above keeps this cast from throwing.
                if (DataModemProfileManager.IsApnBlacklisted(ProfileAccessPoint, (uint)_connectionViewModel.CurrentDevice.VendorID))
                {
                    MessageDialogBox.ShowMessage(Language.IPModemMessageTitle, Language.IPModemAddProfileHeader,
                        Language.IPModemErrorInputApnBlackListed, MessageBoxImage.Hand);
                    return;
                }
            }

            // _view is set only while ShowView is running, so OkExecute must be called from the
            // open dialog.
            _view.DialogResult = true;
            _view.Close();

        }
        #endregion

        #region public method
        public bool ShowView(Window owner)
        {
            bool ret = true;
            _view = new IPModemAddProfileView(this);
            _view.Owner = owner;
            _view.ShowDialog();
            var bl = _view.DialogResult;
            // ret stays true unless DialogResult is exactly false, so a null result counts as
            // accepted.
            if (bl != null && bl == false)
                ret = false;
            // The next ShowView call builds a new view.
            _view = null;
            return ret;
        }

        #endregion
    }
}
