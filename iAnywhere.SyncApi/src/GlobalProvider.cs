/*
 * Process-wide singleton that holds the default translator's id, display name and photo-sync flag,
 * and raises PropertyChanged when they are set through the private setters.
 * InitializeDefaultTranslatorValues is the path by which internal code sets all three at once. All
 * property access and event raising share one static lock. The class also exposes the engine
 * install path kept by SyncObject, and caches the default translator's supported app types after
 * the first request.
 */
using System;
using System.ComponentModel;

using iAnywhere.SyncApi.Translators;
using NorriRix;
using Translator = iAnywhere.SyncApi.Translator;

namespace iAnywhere.SyncApi
{
	public sealed class GlobalProvider : INotifyPropertyChanged
	{
		/// <summary>
		/// Created eagerly by the static initializer. The private constructor keeps this the only
		/// instance.
		/// </summary>
		private static readonly GlobalProvider _globalProviderSingletonInstance = new GlobalProvider();
		/// <summary>
		/// Static, so one lock guards every property and the event on the single instance. Monitor
		/// locks are reentrant, which lets a setter call OnPropertyChanged, and
		/// InitializeDefaultTranslatorValues call the setters, while the lock is already held.
		/// </summary>
		private static readonly Object _lock = new Object();

        /// <summary>
        /// Internal code that writes this field directly raises no PropertyChanged. Only the
        /// private setter notifies.
        /// </summary>
        internal string _defaultTranslatorDisplayName = "";
        public string DefaultTranslatorDisplayName
        {
            get
            {
                string defaultTranslatorDisplayName;
                lock (_lock)
                {
                    defaultTranslatorDisplayName = this._defaultTranslatorDisplayName;
                }
                return defaultTranslatorDisplayName;
            }
            private set
            {
                lock (_lock)
                {
                    this._defaultTranslatorDisplayName = value;
                    this.OnPropertyChanged("DefaultTranslatorDisplayName");
                }
            }
        }
		
        /// <summary>
        /// Stays 0 until InitializeDefaultTranslatorValues runs.
        /// </summary>
        internal int _defaultTranslatorType;
        public int DefaultTranslatorType
        {
            get
            {
                int defaultTranslatorType;
                lock (_lock)
                {
                    defaultTranslatorType = this._defaultTranslatorType;
                }
                return defaultTranslatorType;
            }
            private set
            {
                lock (_lock)
                {
                    this._defaultTranslatorType = value;
                    this.OnPropertyChanged("DefaultTranslatorType");
                }
            }
        }

        /// <summary>
        /// Stays false until InitializeDefaultTranslatorValues runs.
        /// </summary>
        internal bool _defaultTranslatorSupportsPhotoSync;
        public bool DefaultTranslatorSupportsPhotoSync
        {
            get
            {
                bool defaultTranslatorSupportsPhotoSync;
                lock (_lock)
                {
                    defaultTranslatorSupportsPhotoSync = this._defaultTranslatorSupportsPhotoSync;
                }
                return defaultTranslatorSupportsPhotoSync;
            }
            private set
            {
                lock (_lock)
                {
                    this._defaultTranslatorSupportsPhotoSync = value;
                    this.OnPropertyChanged("DefaultTranslatorSupportsPhotoSync");
                }
            }
        }

		public string EngineInstallPath
		{
			get
			{
				string engineInstallPath;
				lock (_lock)
				{
					// Read under this class's lock, although the value belongs to SyncObject.
					engineInstallPath = SyncObject.Instance._commonFilesEnginePath;
				}
				return engineInstallPath;
			}
		}

		public static GlobalProvider GlobalProviderInstance
		{
			get
			{
				return _globalProviderSingletonInstance;
			}
		}

		public SyncAppType[] GetDefaultTranslatorSupportedSyncAppTypes()
		{
            // Computed from the default translator on first call and then reused.
            // InitializeDefaultTranslatorValues does not reset it, and every caller receives the
            // same array instance.
            if (_supportedSyncAppTypes == null)
            {
                _supportedSyncAppTypes = SyncObject.Instance.GetTranslatorList().GetDefaultTranslator().GetSupportedSyncAppTypes();
            }
			return _supportedSyncAppTypes;
		}

        /// <summary>
        /// Each setter raises its event even when the value is unchanged. Calling this twice with
        /// identical arguments therefore raises six notifications.
        /// </summary>
        internal void InitializeDefaultTranslatorValues(int defaultTranslatorId, string defaultTranslatorName, bool supportsPhotoSync)
        {
            // The outer lock makes the three updates appear together to readers using the same
            // lock. Notifications fire in the order type, name, photo support.
            lock (_lock)
            {
                this.DefaultTranslatorType = defaultTranslatorId;
                this.DefaultTranslatorDisplayName = defaultTranslatorName;
                this.DefaultTranslatorSupportsPhotoSync = supportsPhotoSync;
            }
        }

		private GlobalProvider()
		{
		}

        /// <summary>
        /// Null until the first call to GetDefaultTranslatorSupportedSyncAppTypes. The null check
        /// and the assignment there are not under _lock.
        /// </summary>
        private SyncAppType[] _supportedSyncAppTypes;

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Handlers run on the calling thread while _lock is held, so a handler that reads these
		/// properties re-enters the lock rather than waiting. The method is public, so any caller
		/// can raise a notification for any property name.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			lock (_lock)
			{
				// Copying the delegate to a local means a handler removed after the null check
				// cannot cause a null invocation.
				var onPropertyChanged = this.PropertyChanged;
				if (onPropertyChanged != null)
				{
					onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}

		#endregion
	}
}
