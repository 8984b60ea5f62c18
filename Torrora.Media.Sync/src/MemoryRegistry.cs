/*
 * Tracks registered sync services and relays their memory-information events. Each service is
 * subscribed once, and each non-updating event from the music service can trigger autofill
 * selection before being re-raised. Updating notifications are forwarded separately through
 * MemoryIsUpdating.
 */
using System;
using System.Collections.Generic;
using Torrora.Common.Utilities.Events;

namespace Torrora.Media.Sync {
    public class MemoryRegistry {
        public event EventHandler<MemoryInformationEventArgs> MemoryInformationChanged;
        public event EventHandler MemoryIsUpdating;

        private readonly object _memoryChangedLock = new object();
        private readonly Dictionary<ISyncService, IMemoryInformation> _serviceMemoryInformation;

        private MusicService _musicService;

        public MemoryRegistry() {
            _serviceMemoryInformation = new Dictionary<ISyncService, IMemoryInformation>();
        }

        public void RegisterService(ISyncService service) {
            lock (_memoryChangedLock) {
                // The key check keeps a service registered twice from being subscribed twice,
                // which would raise every event twice.
                if (!_serviceMemoryInformation.ContainsKey(service)) {
                    _serviceMemoryInformation[service] = null;
                    if (service is IMusicService) {
                        _musicService = (MusicService)service;
                    }
                    service.MemoryInformationChanged += OnMemoryInformationChanged;
                }
            }
        }

        private void OnMemoryInformationChanged(object sender, MemoryInformationEventArgs e) {
            
            // Updating notifications stop here, so autofill and MemoryInformationChanged only run
            // for completed memory information.
            if (e.IsUpdating) {
                Eventer.Raise(sender, MemoryIsUpdating);
                return;
            }
            
            if (sender is IMusicService && _musicService.IsMusicAutofillSelected) {
                _musicService.DoAutofillSelection((MemoryInformation)e.MemoryInformation);
            }

            Eventer.Raise(sender, MemoryInformationChanged, e);
        }

        public void ClearCachedMemoryInfo() {
            lock (_memoryChangedLock) {
                // Keys are copied first so the values can be reset without changing the dictionary
                // while it is being enumerated.
                IList<ISyncService> services = new List<ISyncService>(_serviceMemoryInformation.Keys);
                foreach (ISyncService service in services) {
                    _serviceMemoryInformation[service] = null;
                }
            }
        }
    }
}
