using System.Security;

namespace CalneVio.Services.Interfaces
{
    /// <summary>
    /// GetCachedPassword runs first; PasswordRequired or UnlockOnDeviceRequired is called only the
    /// first time a password is needed on a USB connection.
    /// </summary>
    public interface IDevicePasswordProvider
    {
        /*!
         * Called when a device is locked and the password is required to allow communication with the device. Note that
         * the password is currently send in the clear to the device. This function is not called for the "subsequent" attempts. 
         * That is, this function is only called the first time the password is required to access the device.
         *
         * \param device This is the device object passed into the DeviceConnectedEvent
         * \param context Indicates the reason the password is being requested.
         * \param attemptsLeft Gives the remaining number of attempts.
         * \param maxAttempts Gives the max number of attempts that will be performed before the device is erased.
         * \param password The returned password
         * \return true means that the password is valid and the caller should not call this function again, if and when a subsequent
         * verification fails, until a new USB connection is established. Otherwise, false, means that the caller should
         * call this function again.
         */
        bool PasswordRequired(
            object device,
            IDevicePasswordRequestContext context,
            uint attemptsLeft,
            uint maxAttempts,
            ref SecureString password);

        /*!
         * Called when a device is locked and the user should unlock it on the device (e.g. by typing in a question mark). 
         * This function is not called for the "subsequent" attempts. That is, this function is only called the first time the password is
         * required to access the device.
         * 
         * \param device This is the device object passed into the DeviceConnectedEvent
         * \param context Indicates the reason the password is being requested.
         */
        void UnlockOnDeviceRequired(
            object device,
            IDeviceUnlockRequestContext context);

        /**
         * Called before PasswordRequired and UnlockOnDeviceRequired, to give the module a chance to provide a cached password (if it has one).
         * @return true if retrieval of the cached password succeeded.
         * WARNING: Users of this function should save the SecureString object to be returned to them. Passing a SecureString object out of DDM to another DLL
         * across process boundaries can cause issues with the .NET library, causing DDM to crash. This problem has not been fully investigated and correctly
         * identified yet. For example, calling SecureString.Clear() on a string returned by this function can cause a crash. Doing this still seems to be the only
         * way to reliably clear a SecureString object from memory, however.
         */
        bool GetCachedPassword(
            object device,
            ref SecureString password);
    }
}
