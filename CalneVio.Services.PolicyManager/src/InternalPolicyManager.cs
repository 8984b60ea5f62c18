/*
 * Static helpers shared by the policy manager. One hands a blob to a fresh PolicyBlobParser.
 * Another decides WebSL support from the device's cached capabilities and service books plus two
 * optional desktop policy values. The rest keep a process-wide bit set of InternalPolicyTags with
 * set, clear and test operations, held in one static field so every caller sees the same state.
 */
using System;
using System.Collections.Generic;
using CalneVio.Common.Policy;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.Device;

namespace CalneVio.Services.PolicyManager
{
    public class InternalPolicyManager
    {
        /// <summary>
        /// Starts as None and is changed only through SetPolicy and UnSetPolicy.
        /// </summary>
        private static InternalPolicyTags currentPolicyTags;
        public static InternalPolicyTags CurrentPolicyTags
        {
            get { return InternalPolicyManager.currentPolicyTags; }
        }

        /// <summary>
        /// Returns null for a null blob; devPin is stored on the result unchanged.
        /// </summary>
        public static PolicySet ParsePolicyBlob(byte[] blob, uint devPin)
        {
            PolicyBlobParser policyParser = new PolicyBlobParser();
            return policyParser.ParsePolicyBlob(blob, devPin);
        }

        /// <summary>
        /// IsWebSLEnabled.
        /// </summary>
        /// <param name="isWebSlEnabledFromDesktopPolicy">null means not avaiable from desktop policy</param>
        /// <param name="isForceAppLoaderUpdateEnabled">null means not avaiable from desktop policy</param>
        internal static bool IsWebSLEnabled(
            object token,
            IDevice device,
            ref bool isProvisioning,
            bool? isWebSlEnabledFromDesktopPolicy,
            bool? isForceAppLoaderUpdateEnabled)
        {
            bool webSLSupport = false;
            isProvisioning = false;
            uint? deviceVendorID = device.VendorID;
            bool isServicedbyBES = false;
            // Stays -1 when capabilities can't be loaded, and the final rule below treats -1 as
            // enabled.
            int iswebSlEnabled = -1;

            IHandheldAgentService dataExchangeHaService = device.GetHandheldAgentService(token);

            // Both lookups read cached data. A DeviceConnectionException from either is logged and
            // the decision goes on with what was gathered, while other exceptions reach the
            // caller.
            try
            {
                IDeviceCapabilities deviceCapabilities = dataExchangeHaService.GetDeviceCapabilities(HandheldAgentLoadType.Cached);
                iswebSlEnabled = deviceCapabilities.IsWebSLEnabled;
            }
            catch (CalneVio.Services.Device.DeviceConnectionException dce)
            {
                LogService.Logger.Error(string.Format("Error occuring loading DeviceCapabilities"), dce);
            }

            try
            {
                IDeviceServiceBooks deviceServiceBooks = dataExchangeHaService.GetDeviceServiceBooks(HandheldAgentLoadType.Cached);

                foreach (IDeviceServiceBook deviceServiceBook in deviceServiceBooks)
                {
                    // Case-insensitive match on five service book CIDs; only books with these CIDs
                    // can mark the device as serviced by BES.
                    if (string.Compare(deviceServiceBook.Cid, "CMIME", true) == 0
                     || string.Compare(deviceServiceBook.Cid, "CICAL", true) == 0
                     || string.Compare(deviceServiceBook.Cid, "SYNC", true) == 0
                     || string.Compare(deviceServiceBook.Cid, "IPPP", true) == 0
                     || string.Compare(deviceServiceBook.Cid, "ALP", true) == 0)
                    {
                        string uid = deviceServiceBook.Uid;

                        //BES + NON BCRYPTED 
                        if (deviceServiceBook.ServiceId != null)
                        {
                            // The low 16 bits give the server type. For example, ServiceId
                            // 0x00030005 yields 5, which counts as BES. A book with a ServiceId
                            // never reaches the encryption checks below, whatever its type.
                            uint serverType = deviceServiceBook.ServiceId.GetValueOrDefault() & 0xFFFF;
                            switch (serverType)
                            {
                                case 1:
                                case 5:
                                case 6:
                                case 7:
                                    {
                                        isServicedbyBES = true;
                                        continue;
                                    }
                                default:
                                    continue;
                            }
                        }
                        //BCrypted service book has encryption type 2
                        if (deviceServiceBook.EncryptionType == 2 && uid.IndexOf('@') == -1)
                        {
                            isServicedbyBES = true;
                        }
                        //BONG+NON BCRYPTED
                        else if (deviceServiceBook.EncryptionType == 1)
                        {
                            continue;
                        }
                    }
                    else if (string.Compare(deviceServiceBook.Name, "provisioning", true) == 0
                    && string.Compare(deviceServiceBook.Cid, "provisioning", true) == 0)
                    {
                        isProvisioning = true;
                    }
                }
            }
            catch (DeviceConnectionException e)
            {
                LogService.Logger.Error(string.Format("Error occuring loading DeviceServiceBooks"), e);
            }

            // The first matching rule wins. A missing or low vendor ID enables WebSL, and
            // ForceAppLoaderUpdate set to false disables it. Next a desktop WebSL value decides,
            // and otherwise only a BES-serviced device whose capability reports 0 is disabled. For
            // example, vendor 120 with no desktop values, a BES book and capability 0 gives false.
            if ((deviceVendorID == null) || (deviceVendorID < 100))
            {
                webSLSupport = true;
            }
            else if (isForceAppLoaderUpdateEnabled != null && !isForceAppLoaderUpdateEnabled.Value)
            {
                // Desktop policy setting "Policy_ForceAppLoaderUpdate = false" overrides everything
                webSLSupport = false;
            }
            else if (isWebSlEnabledFromDesktopPolicy != null)
            {
                webSLSupport = isWebSlEnabledFromDesktopPolicy.Value;
            }
            else
            {
                webSLSupport = !isServicedbyBES || iswebSlEnabled != 0; //Unserviced devices don't have BES ITpolicies
            }

            LogService.Logger.InfoFormat("IsWebSLEnabled - IsWebSLEnabled: {0}",
                webSLSupport);
            LogService.Logger.InfoFormat("IsWebSLEnabled - Vendor id: {0}. Desktop IT Policy for Force AppLoader Update: {1}. Desktop WebSL IT Policy: {2}. Device WebSL IT Policy: {3}. Device is serviced by BES: {4}.",
                deviceVendorID,
                isForceAppLoaderUpdateEnabled == null ? "undefined" : isForceAppLoaderUpdateEnabled.ToString(),
                isWebSlEnabledFromDesktopPolicy == null ? "undefined" : isWebSlEnabledFromDesktopPolicy.ToString(),
                iswebSlEnabled,
                isServicedbyBES);

            return webSLSupport;
        }

        /// <summary>
        /// True when any bit of policyTag is set, so a combined mask passes if even one of its
        /// flags is set; None always gives false.
        /// </summary>
        public static bool IsPolicySet(InternalPolicyTags policyTag)
        {
            if ((currentPolicyTags & policyTag) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ORing an already set bit changes nothing, so the check only skips a redundant write.
        /// </summary>
        public static void SetPolicy(InternalPolicyTags policyTag)
        {
            if (!IsPolicySet(policyTag))
            {
                currentPolicyTags = currentPolicyTags | policyTag;
            }
        }

        public static void UnSetPolicy(InternalPolicyTags policyTag)
        {
            // None means clear everything. ANDing with ~None would keep every bit, so the reset is
            // needed, and the next line then leaves the value at None.
            if (InternalPolicyTags.None == policyTag)
                currentPolicyTags = InternalPolicyTags.None;

            currentPolicyTags = currentPolicyTags & ~policyTag;
        }
    }
}
