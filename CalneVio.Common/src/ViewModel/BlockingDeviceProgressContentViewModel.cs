/*
 * Shows the progress of a device operation that blocks other use of the device, and offers
 * cancellation. The warning text comes straight from the progress object, the two detail strings
 * are raised to the UI only when they change, and CancelCommand forwards to the progress object. A
 * local flag disables the command after a successful cancel request so that it is not sent twice.
 */
using System;

using Torrora.Common.Utilities;
using CalneVio.Common.Logger;
using CalneVio.Services.Device;

namespace CalneVio.Common.ViewModel
{
    public class BlockingDeviceProgressContentViewModel : ApplicationContentViewModel
    {
        public IDevice CurrentDevice { get; private set; }

        /// <summary>
        /// Reads Progress.Description on every get and raises no change notification of its own, so
        /// the UI refreshes it only when something else rebinds it.
        /// </summary>
        public string WarningText { get { return Progress.Description; } }
        public INotifyProgress Progress { get; private set;}

        private string _actionDetailsHtml;

        public string ActionDetailsHtml
        {
            get { return _actionDetailsHtml; }

            set
            {
                // string.Compare accepts null on either side, so moving between null and a value
                // counts as a change, and null to null does not.
                if (string.Compare(_actionDetailsHtml, value) != 0)
                {
                    _actionDetailsHtml = value;
                    OnPropertyChanged("ActionDetailsHtml");
                }
            }
        }

        private string _actionDetailsHeader;

        public string ActionDetailsHeader
        {
            get { return _actionDetailsHeader; }

            set
            {
                if (string.Compare(_actionDetailsHeader, value) != 0)
                {
                    _actionDetailsHeader = value;
                    OnPropertyChanged("ActionDetailsHeader");
                }
            }
        }

        public CommandBase CancelCommand { get; set; }
        private bool _cancelInProgress;

        private void InitializeCommands()
        {
            // The execute and can-execute lambdas read Progress and the flag each time they run,
            // so they see the current state rather than a copy taken when the command was built.
            CancelCommand = new CommandBase(arg =>
                {
                    try
                    {
                        Progress.Cancel(this);
                        // The flag is set only after Cancel returns without throwing, so a failed
                        // request leaves the command enabled for another try.
                        _cancelInProgress = true;
                    }
                    catch (Exception e)
                    {
                        LogService.Logger.ErrorFormat("Error cancelling operation.", e);
                    }
                }, (arg) => 
                    { return !_cancelInProgress && Progress.CanBeCancelled; } );
        }

        public BlockingDeviceProgressContentViewModel(IDevice device, INotifyProgress progress)
		{
            Progress = progress;
            CurrentDevice = device;
            // Progress is assigned before the command is built, so the command's lambdas always
            // find it set.
            InitializeCommands();
        }
    }
}
