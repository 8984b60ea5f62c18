/*
 * Shows a modal configuration message dialog. Its ConfigCommand closes the dialog with
 * DialogResult set to true. ShowView returns false only when the dialog ends with DialogResult
 * false.
 */
using System.Windows;
using CalneVio.IPModem.View;
using CalneVio.Common.ViewModel;
using CalneVio.Common;
using CalneVio.Services.Device;
namespace CalneVio.IPModem.ViewModel
{
    public class IPModemConfigurationMessageViewModel : ViewModelBase
    {
        private IPModemConfigurationMessageView _view;

        public CommandBase ConfigCommand { get; private set; }

        public IPModemConfigurationMessageViewModel()
        {
            ConfigCommand = new CommandBase((p) => { ConfigExecute();});
        }

        #region private method
        internal void ConfigExecute()
        {
            // _view exists only during ShowView, so this command works only while the dialog is
            // open.
            _view.DialogResult = true;
            _view.Close();
        }
        #endregion

        #region public method
        public bool ShowView(Window owner)
        {
            bool ret = true;
            _view = new IPModemConfigurationMessageView(this);
            _view.Owner = owner;
            _view.ShowDialog();
            var bl = _view.DialogResult;
            if (bl != null && bl == false)
                ret = false;
            // Dropping the reference means each ShowView call builds a fresh view.
            _view = null;
            return ret;
        }

        #endregion
    }
}
