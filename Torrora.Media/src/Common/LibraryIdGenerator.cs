using System;
using System.Globalization;
using System.Security.Principal;
using Torrora.Application.Utilities;
using Torrora.Common.Utilities;

namespace Torrora.Media.Common
{
    /// <summary>
    /// Class responsible for generating library ids for desktop and device libraries.
    /// </summary>
    public class LibraryIdGenerator
    {
        #region Fields

        /// <summary>
        /// Cached per process once built, so each desktop library keeps one id for the life of the
        /// process.
        /// </summary>
        private static IntegerLibraryId __wmpLibraryId;
        private static IntegerLibraryId __desktopPictureLibraryId;
        private static IntegerLibraryId __desktopVideoLibraryId;
        private static IntegerLibraryId __desktopDocsLibraryId;
        private static Object __libraryIdLock = new Object();

        #endregion

        #region Methods

        // The media sync engine (Torrora.Media.Sync) names libraries by their MediaSource, whose values are the LibraryIdentifier values.
        public static IntegerLibraryId GetDeviceLibraryId(MediaSource mediaSource, uint devicePin)
        {
            return GetDeviceLibraryId((LibraryIdentifier)mediaSource, devicePin);
        }

        public static IntegerLibraryId GetDesktopLibraryId(MediaSource mediaSource)
        {
            return GetDesktopLibraryId((LibraryIdentifier)mediaSource);
        }

        /// <summary>
        /// Gets the library id for a device library.
        /// </summary>
        /// <param name="identifier">The device library identifier.</param>
        /// <param name="devicePin">The device pin.</param>
        /// <returns></returns>
        public static IntegerLibraryId GetDeviceLibraryId(LibraryIdentifier identifier, uint devicePin)
        {
            // A zero pin is rejected, and only the two device library kinds are allowed.
            Validate.ParamNotZero(devicePin, "devicePin");
            Validate.AssertIsTrue<ArgumentException>(identifier == LibraryIdentifier.DevicePictureLibrary
                                                        || identifier == LibraryIdentifier.DeviceVideoLibrary);

            //The left 32 bits of the library id is the device pin
            long pin = devicePin.GetHashCode();
            //The right 32 bits of the library id is the library identifier
            long libType = identifier.GetHashCode();
            // The 32-bit hash of the pin is sign-extended to long before the shift, so the top
            // half holds the pin bits. The type's hash is also sign-extended before the OR, so a
            // negative enum value would set all of the high bits. For example, pin 0x1 and type 4
            // give 0x0000000100000004.
            long libId = (pin << 32 | libType);

            return new IntegerLibraryId(libId);
        }

        /// <summary>
        /// Gets the library id for a desktop library.
        /// </summary>
        /// <param name="identifier">The desktop library identifier.</param>
        /// <returns></returns>
        public static IntegerLibraryId GetDesktopLibraryId(LibraryIdentifier identifier)
        {
            switch (identifier)
            {
                case LibraryIdentifier.WmpLibrary:
                    // Each desktop kind has its own cache field, passed by ref so the first call
                    // fills it.
                    return GetWmpOrFsdsLibraryId(ref __wmpLibraryId, LibraryIdentifier.WmpLibrary);
                case LibraryIdentifier.DesktopPictureLibrary:
                    return GetWmpOrFsdsLibraryId(ref __desktopPictureLibraryId, LibraryIdentifier.DesktopPictureLibrary); 
                case LibraryIdentifier.DesktopVideoLibrary:
                    return GetWmpOrFsdsLibraryId(ref __desktopVideoLibraryId, LibraryIdentifier.DesktopVideoLibrary); 
                case LibraryIdentifier.MyDocuments:
                    return GetWmpOrFsdsLibraryId(ref __desktopDocsLibraryId, LibraryIdentifier.MyDocuments);
                default:
                    throw new InvalidOperationException("This method only gets ids for Wmp, Picture, and Video libraries.");
            }
        }

        /// <summary>
        /// Old from version 6.0.2.  Used to upgrade v602 filenames to v603 filenames.
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public static IntegerLibraryId GetV602DesktopLibraryId(LibraryIdentifier identifier)
        {
            switch (identifier)
            {
                case LibraryIdentifier.WmpLibrary:
                    // When a v6.0.2 id is found in the registry it is used as is; otherwise the id
                    // is rebuilt the v6.0.2 way.
                    return GetV602WmpOrFsdsLibraryId(RegistryManagerMediaSync.GetWindowsMediaPlayerLibraryId(),
                        LibraryIdentifier.WmpLibrary);
                case LibraryIdentifier.DesktopPictureLibrary:
                    return GetV602WmpOrFsdsLibraryId(RegistryManagerMediaSync.GetDesktopPictureLibraryId(),
                        LibraryIdentifier.DesktopPictureLibrary);
                case LibraryIdentifier.DesktopVideoLibrary:
                    return GetV602WmpOrFsdsLibraryId(RegistryManagerMediaSync.GetDesktopVideoLibraryId(),
                        LibraryIdentifier.DesktopVideoLibrary);
                default:
                    throw new InvalidOperationException("This method only gets ids for Wmp, Picture, and Video libraries.");
            }
        }

        private static IntegerLibraryId GetWmpOrFsdsLibraryId(ref IntegerLibraryId libraryId,
                                        LibraryIdentifier libraryType)
        {
            // The lock makes concurrent first calls build and store one id.
            lock (__libraryIdLock)
            {
                if (libraryId != null)
                {
                    return libraryId;
                }

                // The seed joins the machine name and the user name, so the id differs per machine
                // and per user.
                string machineName = Environment.MachineName + WindowsIdentity.GetCurrent().Name;
                libraryId = GenerateUniqueLibraryId(machineName, libraryType);

                return libraryId;
            }
        }

        /// <summary>
        /// Old from version 6.0.2.  Used to upgrade v602 filenames to v603 filenames.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="libraryType"></param>
        /// <returns></returns>
        private static IntegerLibraryId GetV602WmpOrFsdsLibraryId(string id, LibraryIdentifier libraryType)
        {
            if (id != null)
            {
                // The stored registry value is read as hex.
                return new IntegerLibraryId(long.Parse(id, NumberStyles.HexNumber));
            }
            // This older seed uses only the user name, without the machine name, so it differs
            // from the current scheme.
            return GenerateUniqueLibraryId(WindowsIdentity.GetCurrent().Name, libraryType);
        }

        /// <summary>
        /// Generates an id using the nonrandom string.  This method will always return
        /// the same id given the same string.  This is usefull for applications that have
        /// persistent storage across machines, names and installs.
        /// </summary>
        /// <param name="nonRandomString">The unique string that you want to use to generate an id.</param>
        /// <param name="libraryType">The type of library for this id.</param>
        private static IntegerLibraryId GenerateUniqueLibraryId(string nonRandomString,
                                    LibraryIdentifier libraryType)
        {
            //The left 32 bits of the library id is the hash of the string
            //The right 32 bits of the library id is the library identifier
            long uniqueInt = nonRandomString.GetHashCode();
            // String.GetHashCode gives a stable value only within one runtime build; ids derived
            // from it can change when the runtime changes.
            long libTypeInt = libraryType.GetHashCode();
            // The hash is sign-extended, so a negative libTypeInt would fill the upper 32 bits
            // through the OR.
            long libId = (uniqueInt << 32 | libTypeInt);

            return new IntegerLibraryId(libId);
        }

        #endregion
    }
}
