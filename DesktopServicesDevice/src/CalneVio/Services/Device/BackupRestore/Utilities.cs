/*
 * Copies SecureString contents into native wide and narrow string objects through Module1 helpers,
 * zeroes native wide strings, and turns native character pointers back into managed strings. It
 * also builds display version strings: a VersionInfo parsed from the bundle version supplies a
 * condensed version and minor revision, which fill format templates read from DeviceModule
 * resources. It classifies 32-bit hardware IDs by exact-value lists and by a form-factor bit mask.
 * It also converts between hex text and byte arrays, optionally reversing the byte order. Every
 * Utilities method is static and none shares state; the BackupFileLoader constructor does nothing.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using Torrora.Common.Utilities;
using CalneVio.Services.QNXDevice;
using msclr.interop;

namespace CalneVio.Services.Device.BackupRestore
{
    public partial class BackupFileLoader
    {
        /// <summary>
        /// Constructor for the Backup File Loader.
        /// </summary>
        public BackupFileLoader()
        {
        }
    }

}

namespace CalneVio.Services.Device
{
    internal class Utilities
    {
        static Utilities()
        {
        }

        /// <summary>
        /// Clears the output first, so a null input leaves it empty before the throw. The secure
        /// contents are copied into unmanaged memory as UTF-16 and that pointer is handed to
        /// AssignWideString. The finally block then zeroes and frees the buffer, even if the
        /// assignment throws. Because any failure propagates as an exception, the method either
        /// returns true or throws.
        /// </summary>
        public static unsafe bool ManagedSecureStringToStlWString(SecureString input, std.StdWString* output)
        {                      
            global::Module1.ClearWideString(output);
            if (input == null)
            {
                throw new ArgumentNullException("input", "ManagedSecureStringToStlWstring");
            }

            // IntPtr.Zero is the value the finally block receives if
            // SecureStringToGlobalAllocUnicode throws before a buffer exists.
            IntPtr buffer = IntPtr.Zero;
            bool returnValue = false;
            try
            {
                buffer = Marshal.SecureStringToGlobalAllocUnicode(input);
                global::Module1.AssignWideString(output, (ushort *)buffer.ToPointer());
                returnValue = true;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(buffer);
            }
            return returnValue;
        }

        /// <summary>
        /// Same flow as the wide version, but the secure contents become ANSI bytes, which are
        /// assigned to a narrow string. The buffer is then zeroed with the matching ANSI free call.
        /// </summary>
        public static unsafe bool ManagedSecureStringToStlString(SecureString input, std.StdString* output)
        {
            global::Module1.ClearNarrowString(output);
            if (input == null)
            {
                throw new ArgumentNullException("input", "ManagedSecureStringToStlString");
            }

            IntPtr buffer = IntPtr.Zero;
            bool returnValue = false;
            try
            {
                buffer = Marshal.SecureStringToGlobalAllocAnsi(input);
                global::Module1.AssignNarrowString(output, (sbyte *)buffer.ToPointer());
                returnValue = true;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocAnsi(buffer);
            }
            return returnValue;
        }

        /// <summary>
        /// Overwrites GetWideStringSize bytes at the string's data pointer with zeros before
        /// clearing it, so the old characters are not left in that memory.
        /// </summary>
        public static unsafe void SecureWipeStlWString(std.StdWString* input)
        {
            global::Module1.memset((void *)global::Module1.GetWideStringData(input), 0, global::Module1.GetWideStringSize(input));
            global::Module1.ClearWideString(input);
        }

        /// <summary>
        /// A parameterless Win32Exception reads the calling thread's last Win32 error, so this must
        /// run right after the failing native call, before another call can overwrite that error.
        /// </summary>
        public static string GetLastWin32ErrorMessage()
        {
            System.ComponentModel.Win32Exception win32Exception = null;
            string msg;

            win32Exception = new System.ComponentModel.Win32Exception();
            msg = win32Exception.Message;

            return msg;
        }

        /// <summary>
        /// With a bundle version, its condensed version and minor revision fill {0} and {1} of the
        /// bundle template. Otherwise only appsVersion fills the apps template, and a null
        /// appsVersion formats as an empty placeholder.
        /// </summary>
        public static string GetDisplayShortVersion(string bundleVersion, string appsVersion)
        {
            VersionInfo bundleInfo = null;
            string returnStr;
            string devShortVersionBundleFmt = null;
            string devShortVersionAppsFmt = null;

            returnStr = null;

            if (bundleVersion != null)
            {
                bundleInfo = new VersionInfo(bundleVersion);
                UInt32 devMinorRevision = (UInt32)bundleInfo.MinorRevision;
                string condensedVersion = bundleInfo.CondensedVersion();
                devShortVersionBundleFmt = DeviceModule.Resources.GetString("DeviceShortVersionUsingBundle");
                returnStr = string.Format(devShortVersionBundleFmt, condensedVersion, devMinorRevision);
            }
            else
            {
                devShortVersionAppsFmt = DeviceModule.Resources.GetString("DeviceShortVersionUsingApps");
                returnStr = string.Format(devShortVersionAppsFmt, appsVersion);
            }

            return returnStr;
        }

        /// <summary>
        /// This overload has no null check, so bundleVersion is always parsed. The tablet template
        /// receives the condensed version, the minor revision and platformVersion as arguments 0 to
        /// 2.
        /// </summary>
        public static string GetDisplayFullVersion(string bundleVersion, string platformVersion)
        {
            VersionInfo bundleInfo = null;
            string returnStr;
            string devFullVersion = null;

            bundleInfo = new VersionInfo(bundleVersion);
            UInt32 devMinorRevision = (UInt32)bundleInfo.MinorRevision;
            string condensedVersion = bundleInfo.CondensedVersion();
            devFullVersion = DeviceModule.Resources.GetString("TabletFullVersion");
            returnStr = string.Format(devFullVersion, condensedVersion, devMinorRevision, platformVersion);

            return returnStr;
        }

        /// <summary>
        /// The bundle template gets four arguments: condensed version, minor revision, appsVersion
        /// and platformVersion. The apps template gets only appsVersion and platformVersion.
        /// </summary>
        public static string GetDisplayFullVersion(string bundleVersion, string appsVersion, string platformVersion)
        {
            VersionInfo bundleInfo = null;
            string returnStr;
            string devFullVersionBundleFmt = null;
            string devFullVersionAppsFmt = null;
            
            returnStr = null;

            if (bundleVersion != null)
            {
                bundleInfo = new VersionInfo(bundleVersion);

                UInt32 devMinorRevision = (UInt32)bundleInfo.MinorRevision;
                string condensedVersion = bundleInfo.CondensedVersion();
                devFullVersionBundleFmt = DeviceModule.Resources.GetString("DeviceFullVersionUsingBundle");
                returnStr = string.Format(devFullVersionBundleFmt, condensedVersion, devMinorRevision, appsVersion, platformVersion);
            }
            else
            {
                devFullVersionAppsFmt = DeviceModule.Resources.GetString("DeviceFullVersionUsingApps");
                returnStr = string.Format(devFullVersionAppsFmt, appsVersion, platformVersion);
            }

            return returnStr;
        }
        
        /// <summary>
        /// True for any ID accepted by the three family checks, and also for 0xFFFFFFFF, which is
        /// matched directly here.
        /// </summary>
        public static bool IsQnxDevice(UInt32 hardwareId)
        {
            return (IsPlaybookDevice(hardwareId) || IsCycloneDevice(hardwareId) || IsQnxPhoneDevice(hardwareId) || 
                    (hardwareId == 0xFFFFFFFF));
        }
        
        /// <summary>
        /// Exact-match list only; any other ID returns false, even one that shares bits with a
        /// listed value.
        /// </summary>
        public static bool IsPlaybookDevice(UInt32 hardwareId)
        {
            switch (hardwareId) {
                 case 0x04001A0B:
                 case 0x05001A06:
                 case 0x06001A06:
                 case 0x0C001A06:
                 case 0x0D001A06:
                 case 0x0E001A06:
                     return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if a device is a R031 family based product.  The form factor of the product is held in the hardware ID bits selected by 0x0000FF00.
        /// R031 has the value 0x1A in these bits.
        /// </summary>
        public static bool IsR031FormFactor(UInt32 hardwareId)
        {
            // Example: 0x05001A06 masked gives 0x1A00, so it matches. 0x02002106 masked gives
            // 0x2100, so it does not.
            const UInt32 R031_FORM_MASK = 0x0000FF00;
            UInt32 formField = R031_FORM_MASK & hardwareId;

            //Return if there is a match with R031
            return formField == 0x1A00;	
        }

        public static bool IsCycloneDevice(UInt32 hardwareId)
        {
            return (hardwareId == 0x02002106);  
        }
        
        /// <summary>
        /// Only these five exact values match; the decimal form of each is noted beside it.
        /// </summary>
        public static bool IsQnxPhoneDevice(UInt32 dwHardwareID)
        {
			return dwHardwareID == 0x04002307  /* 67117831  */
				|| dwHardwareID == 0x8500080A  /* 2231371786 */
				|| dwHardwareID == 0x8400240A  /* 2214601738 */
				|| dwHardwareID == 0x8500240A  /* 2231378954 */
				|| dwHardwareID == 0x04002607; /* 67118599  */
        }

        /// <summary>
        /// The marshal_context holds any temporary memory used by the conversion. Disposing it
        /// after marshal_as leaves the returned managed string intact.
        /// </summary>
        public static unsafe string StlWStringToManagedString(ushort* input)
        {
            marshal_context context = new marshal_context();
            IDisposable dispose;
            string res = null;
            {
                dispose = context;
                res = context.marshal_as(input);
                if (dispose != null)
                {
                    dispose.Dispose();
                }
                return res;
            }
        }

        /// <summary>
        /// Narrow counterpart of StlWStringToManagedString, with the same context lifetime.
        /// </summary>
        public static unsafe string StlStringToManagedString(sbyte* input)
        {
            marshal_context context = new marshal_context();
            IDisposable dispose;
            string res = null;
            {
                dispose = context;
                res = context.marshal_as(input);
                if (dispose != null)
                {
                    dispose.Dispose();
                }
                return res;
            }
        }

        /// <summary>
        /// Returns null, not an empty array, for an odd length; an empty string yields an empty
        /// array. Lowercasing does not change how Convert.ToByte parses base 16, and a non-hex pair
        /// throws FormatException. Example: "0a1b" gives {0x0A, 0x1B}, or {0x1B, 0x0A} with
        /// invertBytes.
        /// </summary>
        public static Byte[] HexStringToByteArray(string input, bool invertBytes)
        {
            string workingString = input.ToLower();
            Byte[] returnBytes = null;

            // must be an even number of characters
            if (input.Length % 2 == 0)
            {
                returnBytes = new Byte[workingString.Length / 2];

                // decide where to store
                int storeIndex;

                if (invertBytes)
                {
                    // With invertBytes the first pair is stored in the last slot, and each later
                    // pair one slot earlier.
                    storeIndex = workingString.Length / 2 - 1;
                }
                else
                {
                    storeIndex = 0;
                }

                for (int i = 0; i < workingString.Length; i += 2)
                {
                    string twoCharBytes = workingString.Substring(i, 2);
                    returnBytes[storeIndex] = Convert.ToByte(twoCharBytes, 16);

                    if (invertBytes)
                    {
                        storeIndex--;
                    }
                    else
                    {
                        storeIndex++;
                    }
                }
            }
            return returnBytes;
        }

        /// <summary>
        /// BitConverter gives uppercase pairs joined by dashes, such as "0A-1B", and stripping the
        /// dashes gives "0A1B". With invertBytes a reversed copy is formatted, leaving the caller's
        /// array untouched, so {0x0A, 0x1B} becomes "1B0A". Feeding HexStringToByteArray output
        /// back in with the same flag restores the original digits in uppercase.
        /// </summary>
        public static string ByteArrayToHexString(Byte[] input, bool invertBytes)
        {
            string returnString = null;

            if (invertBytes)
            {
                Byte[] invertedCopy = new Byte[input.Length];

                for (int i = 0, reverseIndex = input.Length - 1; i < input.Length; i++, reverseIndex--)
                {
                    invertedCopy[reverseIndex] = input[i];
                }
                returnString = BitConverter.ToString(invertedCopy).Replace("-", "");

            }
            else
            {
                returnString = BitConverter.ToString(input).Replace("-", "");
            }
            return returnString;
        }

        /// <summary>
        /// Null and empty input both return an empty string. Only the first character is
        /// uppercased, using the current culture.
        /// </summary>
        public static string uppercaseFirst(string s)
        {
            // Check for empty string.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Return char and concat substring.
            return char.ToUpper(s[0]) + s.Substring(1);
        }
        
        /// <summary>
        /// Same result as the bundle branch of GetDisplayShortVersion, but it uses the tablet
        /// template and parses bundleVersion unconditionally.
        /// </summary>
        public static string GetQNXDisplayShortVersion(String bundleVersion)
        {
            VersionInfo bundleInfo = null;
            string returnStr;
            string devShortVersion = null;

            returnStr = null;

            bundleInfo = new VersionInfo(bundleVersion);

            UInt32 devMinorRevision = (UInt32)bundleInfo.MinorRevision;
			string condensedVersion = bundleInfo.CondensedVersion();

            devShortVersion = DeviceModule.Resources.GetString("TabletShortVersion");
       
            returnStr = string.Format(devShortVersion, condensedVersion, devMinorRevision);

            return returnStr;
        }          
    }

}
