using System;
using Microsoft.Win32;

namespace CalneVio.Services.Configuration
{
    /// <summary>
    /// Wrapper class to provide access to the Windows Registry.
    /// </summary>
    public class RegistryService
    {
        /// <summary>
        /// Enumeration describing the result of an operation on a registry service.
        /// </summary>
        public enum RegistryServiceStatus
        {
            /// <summary>
            /// The result of the registry service operation was successful.
            /// </summary>
            Ok = 0, 
            
            /// <summary>
            /// The registry service was unable to open the specified subkey.
            /// </summary>
            NoKey, 
            
            /// <summary>
            /// The registry service encountered an exception.
            /// </summary>
            Exception, 

            // The names CalneVio.Common uses for the values above.
            NoError = Ok,
            NoRegistryKey = NoKey,
            RegistryException = Exception,
        }

        /// <summary>
        /// Gets or sets the status of the registry service.
        /// </summary>
        public RegistryServiceStatus Status
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the RegistryService class.
        /// </summary>
        public RegistryService()
        {
        }

        /// <summary>
        /// Reads an entry from the registry.
        /// </summary>
        /// <param name="path">Path within the main registry key specifying the subkey.</param>
        /// <param name="key">Name of the value to read.</param>
        /// <param name="regBaseKey">Base key to access.</param>
        /// <returns>Object containing the value read from the registry, or null on failure.</returns>
        public object ReadEntryFromRegistry(string path, string key, RegistryKey regBaseKey)
        {
            // Status is reset on every call, so it only ever describes the most recent operation
            // on this instance.
            this.Status = RegistryServiceStatus.Ok;

            RegistryKey subKey;

            try
            {
                // A missing subkey comes back as null rather than throwing, so it is reported as
                // NoKey instead of Exception.
                subKey = regBaseKey.OpenSubKey(path);
                if (null == subKey)
                {
                    this.Status = RegistryServiceStatus.NoKey;
                    LogService.Logger.ErrorFormat("Unable to get Registry entry. Path: {0} Key: {1}", path, key);
                    return null;
                }

                // A value name that does not exist under an existing subkey also yields null, but
                // Status stays Ok in that case.
                object result = subKey.GetValue(key);

                return result;
            }
            catch (Exception ex)
            {
                this.Status = RegistryServiceStatus.Exception;
                subKey = null;

                LogService.Logger.Error("Unable to get Registry entry", ex);
                return null;
            }
        }

        /// <summary>
        /// Saves an entry to the registry. If the subkey does not exist it will be created.
        /// </summary>
        /// <param name="path">Path within the main registry key specifying the subkey.</param>
        /// <param name="key">Name of the value to read.</param>
        /// <param name="value">Value to save to the registry.</param>
        /// <param name="regBaseKey">Base key to access.</param>        
        public void SaveEntryToRegistry(string path, string key, object value, RegistryKey regBaseKey)
        {
            // Status is reset first so a failure from an earlier call does not leak into this one.
            this.Status = RegistryServiceStatus.Ok;

            RegistryKey subKey;
            
            try
            {
                // CreateSubKey opens the subkey if it exists and creates it otherwise, so saving
                // never fails on a missing path.
                subKey = regBaseKey.CreateSubKey(path);
                
                // Write an integer value in DWORD format.
                if (value.GetType() == typeof(int))
                {
                    subKey.SetValue(key, value, RegistryValueKind.DWord);
                }
                else
                {
                    subKey.SetValue(key, value);
                }
            }
            catch (Exception ex)
            {
                this.Status = RegistryServiceStatus.Exception;
                LogService.Logger.Error("Unable to save Registry entry", ex);
                subKey = null;
            }
        }

        /// <summary>
        /// Deletes an entry from the registry. If the subkey does not exist it will be created.
        /// </summary>
        /// <param name="path">Path within the main registry key specifying the subkey.</param>
        /// <param name="key">Name of the value to read.</param>
        /// <param name="regBaseKey">Base key to access.</param>        
        public void DeleteEntryFromRegistry(string path, string key, RegistryKey regBaseKey)
        {
            this.Status = RegistryServiceStatus.Ok;

            RegistryKey subKey;
            
            try
            {
                // The subkey is opened through CreateSubKey, so deleting from a missing path
                // creates an empty subkey first.
                subKey = regBaseKey.CreateSubKey(path);
                // DeleteValue throws when the value name is absent, which is reported as Status
                // Exception rather than NoKey.
                subKey.DeleteValue(key);
            }
            catch (Exception ex)
            {
                this.Status = RegistryServiceStatus.Exception;
                LogService.Logger.Error("Unable to delete Registry entry", ex);
                subKey = null;
            }
        }
    }
}
