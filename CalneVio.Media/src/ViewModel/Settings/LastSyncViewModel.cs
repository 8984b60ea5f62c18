/*
 * Exposes the last sync time for a device pin as a nullable DateTime, which stays null until it is
 * set. A LastSyncController is created with this view model and the pin, and is disposed alongside
 * it.
 */
using System;
using CalneVio.Common.ViewModel;
using CalneVio.Media.Controllers.Settings;

namespace CalneVio.Media.ViewModel.Settings
{
    public class LastSyncViewModel : ViewModelBase
    {
        private readonly LastSyncController _controller;
        private DateTime? _lastSyncTime;

        public LastSyncViewModel(uint pin)
        {
            _controller = new LastSyncController(this, pin);
        }

        public DateTime? LastSyncTime
        {
            get { return _lastSyncTime; }
            // Raises PropertyChanged on every assignment, including null and unchanged values.
            set { _lastSyncTime = value; OnPropertyChanged("LastSyncTime"); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _controller.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
