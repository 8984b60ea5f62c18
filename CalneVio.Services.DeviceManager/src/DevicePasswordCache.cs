/*
 * Keeps device passwords in memory, keyed by device PIN, so they can be handed back without asking
 * again. CachePassword stores or replaces an entry, and RetrievePassword returns it only while no
 * unlock attempt has failed. Every 30 seconds a timer drops an entry whose properties report it
 * expired. Policy change notifications are kept in policySet and set the IT policy timeout on the
 * matching entry, either at once or when that device's password is next cached. A single lock
 * guards the dictionary because the timer runs on a pool thread.
 */
using System;
using System.Collections.Generic;
using CalneVio.Services.Device;
using CalneVio.Common;
using System.Security;
using System.Timers;
using CalneVio.Services.Logging;
using CalneVio.Common.Policy;

namespace CalneVio.Services.DeviceManager
{
    internal class DevicePasswordCache
    {
        #region Data Members

        const double _interval = 30000;//recheck expirations every 30 seconds
        object _lock = new object();
        /// <summary>
        /// Keyed by device PIN, so there is at most one entry per device and a later CachePassword
        /// replaces it.
        /// </summary>
        Dictionary<uint, DevicePasswordCacheProperties> _cache;
        private Timer _timer;

        PolicySet policySet = null;
        #endregion

        #region Constructor

        public DevicePasswordCache()
        {
            //initialize the dictionary
            _cache = new Dictionary<uint, DevicePasswordCacheProperties>();                       

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
            // takes _lock before touching the dictionary.
            _timer = new Timer(_interval);
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
            _timer.Enabled = true;

            PolicyCommands.PolicyChangedCommand.RegisterCommand(new CommandBase((arg) => PolicyChangedHandler(arg)));
        }      

        #endregion

        #region Public Methods

        public bool RetrievePassword(object device, uint attemptsLeft, uint maxAttempts, ref SecureString password)
        {
            IDeviceInternal iDevice = device as IDeviceInternal;

            // Fewer attempts left than the maximum means an earlier attempt failed, so the cached
            // password is dropped rather than reused. For example, maxAttempts 10 with
            // attemptsLeft 9 removes the entry and returns false.
            if (attemptsLeft != maxAttempts)
            {
                this.ExpirePassword( iDevice);
                return false;
            }

            lock (_lock)
            {
                if (_cache.ContainsKey(iDevice.Pin))
                {
                    password = _cache[iDevice.Pin].Password;
                    _cache[iDevice.Pin].LastRetrivedTime = DateTime.Now;
                    return true;
                }
                else
                    return false;
            }
        }       

        public void CachePassword( object device, SecureString password)
        {
            IDeviceInternal iDevice = device as IDeviceInternal;

            lock (_lock)
            {
                _cache[ iDevice.Pin] = new DevicePasswordCacheProperties( password);

                //Update the expiry if the device password cache policy is sent in the policyset
                if ((policySet != null) && (policySet.DevicePin == iDevice.Pin))
                {
                    int? newExpiryIT = policySet.GetValue<int>(PolicyItem.DevicePasswordCacheTimeout);
                    // A policy set without the timeout yields null, which is stored as 0.
                    _cache[iDevice.Pin].ITPolicyExpiry = newExpiryIT??0;
                    LogService.Logger.InfoFormat("Updated DevicePasswordCacheTimeout Expiry: new timeout= {0}", newExpiryIT);
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Remove the cache for all the devices
        /// </summary>
        internal void ExpireAll()
        {
            _cache.Clear();
        }

        internal void ExpirePassword( IDeviceInternal device)
        {            
			if( device != null) 
			{
				lock (_lock)
				{
					_cache.Remove(device.Pin);            
				}
			}
        }
        #endregion

        #region Private Methods

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //remove expired passwords

            lock (_lock)
            {
                foreach (KeyValuePair<uint, DevicePasswordCacheProperties> pair in _cache)
                {
                    if (pair.Value.IsPasswordExpired)
                    {
                        LogService.Logger.InfoFormat("Cached Password Expired: pin: {0:X}: {1}", pair.Key, pair.Value.ITPolicyExpiry);
                        // Removing an entry during the foreach invalidates the enumerator, so the
                        // loop returns right after one removal. Any other expired entries wait for
                        // later ticks.
                        _cache.Remove(pair.Key);
                        return;
                    }
                }
            }
        }         

        private void PolicyChangedHandler(object arg)
        {
            // Update IT policy state
            policySet = arg as PolicySet;
            // The last policy set is kept even when this PIN has no cached entry yet, so
            // CachePassword can apply its timeout later.
            if( policySet != null)
			{
				int? newExpiryIT = policySet.GetValue<int>(PolicyItem.DevicePasswordCacheTimeout);
				// Without a timeout value, the existing entry's expiry is left unchanged.
				if(  newExpiryIT != null
					&& _cache.ContainsKey(policySet.DevicePin))
				{
					{
						_cache[policySet.DevicePin].ITPolicyExpiry = newExpiryIT.Value;
						LogService.Logger.InfoFormat("Updated DevicePasswordCacheTimeout Expiry: new timeout= {0}", newExpiryIT);
					}
				}
			}
        }

        #endregion        
    }
}
