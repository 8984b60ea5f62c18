using System.Collections.Generic;
using System.Linq;

using Torrora.Common.Filesystem;
using ServiceConfigurationManager = CalneVio.Services.Configuration.ConfigurationManager;
using ServiceConfigurationService = CalneVio.Services.Configuration.ConfigurationService;

namespace CalneVio.DataSync.PiSynchFacade
{
	/// <summary>
	/// A factory that can deliver loaded configuration service
	/// instances used in the management of multiple, active user profiles.
	/// This is a temporary workaround during PiSynch client refactoring
	/// to minimize changes to the ASIB.
	/// </summary>
	internal static class ConfigurationManagerFactory
	{
		/// <summary>
		/// Returns a ready-to-use configuration service for the given profile path.
		/// </summary>
		/// <param name="configPath">Full path to the desired profile directory.</param>
		public static void GetLoadedConfigurationService(IFolderPath configPath, out ServiceConfigurationService profileConfigurationService, out ServiceConfigurationManager profileConfigurationManager)
		{
			// Profile paths match case-insensitively on their native path text, so "C:\Prof" and
			// "c:\prof" share one loaded service rather than the dictionary's own key equality
			// deciding.
			lock (_configMgrLock)
			{
			if (!instances.Any(x => x.Key.NativePath.ToString().ToLowerInvariant().CompareTo(configPath.NativePath.ToString().ToLowerInvariant()) == 0))
			{
				// The whole lookup runs under the lock, and the check is repeated here so two
				// threads cannot both create and add the same profile.
				lock (_configMgrLock)
				{
					if (!instances
						.Any(x => x.Key.NativePath.ToString().ToLowerInvariant().CompareTo(configPath.NativePath.ToString().ToLowerInvariant()) == 0))
					{
						profileConfigurationManager = new ServiceConfigurationManager();
						profileConfigurationService = new ServiceConfigurationService(profileConfigurationManager, configPath);
						// The configuration is loaded before the pair is added, so a load that
						// throws leaves nothing cached for this path and the next call tries
						// again.
						profileConfigurationService.LoadConfiguration();

						instances.Add(configPath, new KeyValuePair<ServiceConfigurationManager, ServiceConfigurationService>(profileConfigurationManager, profileConfigurationService));

						return;
					}
				}
			}

			// Reached when the profile was already cached, either before the call or by another
			// thread while this one waited on the lock.
			profileConfigurationManager = instances
						.First(x => x.Key.NativePath.ToString().ToLowerInvariant().CompareTo(configPath.NativePath.ToString().ToLowerInvariant()) == 0)
						.Value.Key;
			profileConfigurationService = instances
						.First(x => x.Key.NativePath.ToString().ToLowerInvariant().CompareTo(configPath.NativePath.ToString().ToLowerInvariant()) == 0)
						.Value.Value;
			}

			return;
		}

		/// <summary>
		/// Remove's a loaded configuration service for profile from dictionary
		/// </summary>
		/// <returns>true, if service was removed, false if service is invalid or was not loaded</returns>
		public static bool RemoveConfigurationService(IFolderPath configPath)
		{
			// An unknown path is not an error here: the method still returns true when nothing
			// matched.
			lock (_configMgrLock)
			if (instances.Any(x => x.Key.NativePath.ToString().ToLowerInvariant().CompareTo(configPath.NativePath.ToString().ToLowerInvariant()) == 0))
			{
				// The stored key object is looked up first because the dictionary compares keys
				// its own way, not by the case-insensitive path match.
				if (!instances.Remove(instances
						.First(x => x.Key.NativePath.ToString().ToLowerInvariant().CompareTo(configPath.NativePath.ToString().ToLowerInvariant()) == 0)
						.Key))
				{
					LogService.Logger.ErrorFormat("[ConfigurationManagerFactory]: Could not find path {0} in the dictionary", configPath.NativePath);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Each profile path maps to the manager and the service built on it, kept as one pair so
		/// both are always handed out together.
		/// </summary>
		static Dictionary<IFolderPath, KeyValuePair<ServiceConfigurationManager, ServiceConfigurationService>> instances = new Dictionary<IFolderPath, KeyValuePair<ServiceConfigurationManager, ServiceConfigurationService>>();
		static object _configMgrLock = new object();
	}
}
