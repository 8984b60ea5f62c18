/*
 * Builds a TargetDeviceInformation snapshot of a device for software loading. Identity and version
 * fields are copied for every device. A handheld that is not bricked also gets radio, SIM,
 * personal perimeter and binary patch data, read from the handheld agent service obtained with the
 * caller's token. A failure in those handheld queries is logged, and the partly filled snapshot is
 * still returned.
 */
using System;
using System.Linq;
using System.Text;

using Torrora.Common.Utilities;
using CalneVio;
using CalneVio.Services.Logging;
using CalneVio.Services.Device;
using CalneVio.Services.Device.SoftwareLoading;
using CalneVio.Services.Device.HandheldAgent;

namespace CalneVio.Shell.ViewModel
{
    public static class DeviceExtensions
    {
        public static TargetDeviceInformation GetTargetDeviceInfo(this IDevice device, object token)
        {
            TargetDeviceInformation td = new TargetDeviceInformation();

            td.Pin = device.PIN;
            td.Guid = device.GUID;
            // Missing hardware and vendor IDs are reported as 0 rather than left unset.
            td.HardwareID = device.HardwareID.HasValue ? device.HardwareID.Value : 0;
            td.VendorID = device.VendorID.HasValue ? device.VendorID.Value : 0;
            td.PlatformVersion = device.PlatformVersion;
            td.GallaViaVersion = device.GallaViaAppsVersion;
            td.IMEI = device.IMEI;
            td.BoardSerialNumber = device.BoardSerialNumber;
            td.BundleVersion = device.BundleVersion;
            td.DisplayLocale = device.DisplayLocale;
            td.LegalLocale = device.LegalLocale;
            td.IsBricked = device.IsBricked;

            td.BootromSecure = true;

            // A device that is not a handheld stops here, with only the common fields filled.
            if (device.DeviceClass != DeviceClassType.HandHeld) return td;

            // additional fields for handheld devices
            try
            {
                td.IsNetworkDevice = true;
                // A bricked handheld is flagged as a network device, but the agent is never
                // queried, so its radio, SIM, perimeter and patch fields keep their defaults.
                if (device.IsBricked)
                    return td;

                IHandheldAgentService agentProxy = device.GetHandheldAgentService(token);
                IDeviceRadio deviceRadio = agentProxy.GetDeviceRadioInformation(HandheldAgentLoadType.Software);
                if (deviceRadio != null)
                {
                    td.DeviceRadioVersion = deviceRadio.RadioVersion;

                    if (deviceRadio.CellularStatus != null)
                    {
                        td.DeviceCurrentNPC = deviceRadio.CellularStatus.Npc;
                        td.Iccid = deviceRadio.CellularStatus.SimIccId;
                    }

                    if (deviceRadio.Sims != null)
                    {
                        foreach (IDeviceSim sim in deviceRadio.Sims)
                        {
                            // Takes the SIM whose ICCID matches the one from the cellular status;
                            // when there is no cellular status, the first SIM is taken. If no SIM
                            // matches, the ICCID from the cellular status is kept and the SIM
                            // fields stay empty.
                            if (sim.IccId == td.Iccid || deviceRadio.CellularStatus == null)
                            {
                                td.DeviceHomeNPC = sim.HomeNpc;
                                td.Efgid1 = sim.Efgid1;
                                td.Iccid = sim.IccId;
                                td.Msisdn = sim.Msisdn;
                                td.Imsi = sim.Imsi;
                                // use the current sim and we are done here...
                                break;
                            }
                        }
                    }
                }

                IDevicePerimeters agentPerimeters = agentProxy.GetDevicePerimeters(HandheldAgentLoadType.Software);
                if (agentPerimeters != null)
                {
                    foreach (var perimeter in agentPerimeters)
                    {
                        // Only the first perimeter that is of Handheld type and is also a personal
                        // perimeter supplies the IDs.
                        if (perimeter.Type == PerimeterType.Handheld)
                        {
                            IDevicePersonalPerimeter pp = perimeter as IDevicePersonalPerimeter;
                            if (pp != null)
                            {
                                td.Bbid_id = pp.GallaViaId;
                                td.Bbid_ecoid = pp.EcoId;
                                break; // use this one even if no eco id (it means personal)
                            }
                        }
                    }
                }

                IDeviceCapabilities deviceCapabilities = agentProxy.GetDeviceCapabilities(HandheldAgentLoadType.Software);
                if (deviceCapabilities != null && deviceCapabilities.UpdatePatchTypesSupported != null)
                {
                    StringBuilder supportedTypes = new StringBuilder();
                    // Joins the patch types with semicolons, so "a" and "b" give "a;b"; an empty
                    // list leaves SupportedBinaryPatchTypes unset.
                    foreach (string type in deviceCapabilities.UpdatePatchTypesSupported)
                    {
                        if (supportedTypes.Length > 0)
                            supportedTypes.Append(";");

                        supportedTypes.Append(type);
                    }

                    if (supportedTypes.Length > 0)
                        td.SupportedBinaryPatchTypes = supportedTypes.ToString();
                }
                // Reached only when every agent query succeeded; after an exception this field
                // keeps its default.
                td.slsAuthorizationToken = "";

            }
            catch (Exception ex)
            {
                // Because the exception is swallowed here, callers still get the fields gathered
                // before the failure.
                LogService.Logger.Error("Error retrieving device target device information", ex);
            }
            return td;
        }
    }
}
