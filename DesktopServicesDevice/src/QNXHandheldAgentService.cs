/*
 * Holds device information objects built from a device and one XML document. Refresh rebuilds all
 * seven under m_lock, and each getter reads its field under the same lock, so a getter never runs
 * in the middle of a refresh. Separate getter calls can still return objects from different
 * refreshes. Getters return null before the first Refresh. The modules, ALX groups and service
 * books getters always return null.
 */
using System.Xml;
using CalneVio.Services.Device.HandheldAgent;
using CalneVio.Services.QNXDevice;

internal class QNXHandheldAgentService : IHandheldAgentService {
 /// <summary>
 /// Guards the seven information fields against concurrent Refresh and getter calls.
 /// </summary>
 private object m_lock;

 private IDeviceSoftware m_deviceSoftware;

 private IDeviceHardware m_deviceHardware;

 private IDeviceCapabilities m_deviceCapabilities;

 private IDeviceStatus m_deviceStatus;

 private IDeviceRadio m_deviceRadio;

 private IDevicePerimeters m_devicePerimeters;

 private IDevicePolicyRestrictions m_devicePolicyRestrictions;

 public QNXHandheldAgentService() {
  m_lock = new object();
 }

 public void Refresh(QNXDeviceInternal device, XmlDocument xmldoc) {
  lock (m_lock)
  {
   m_deviceSoftware = new DeviceSoftwareImpl(device, xmldoc);
   m_deviceHardware = new DeviceHardwareImpl(device, xmldoc);
   m_deviceCapabilities = new DeviceCapabilitiesImpl(xmldoc);
   m_deviceStatus = new DeviceStatusImpl(device, xmldoc);
   m_deviceRadio = new DeviceRadioImpl(device, xmldoc);
   m_devicePerimeters = new DevicePerimetersImpl(xmldoc);
   m_devicePolicyRestrictions = new DevicePolicyRestrictionsImpl(xmldoc);
  }
 }

 public virtual IDeviceSoftware GetDeviceSoftware() {
  IDeviceSoftware result;
  // The lock only orders this read against Refresh; the returned object is shared, not copied.
  lock (m_lock)
  {
   result = m_deviceSoftware;
  }
  return result;
 }

 public virtual IDeviceHardware GetDeviceHardware() {
  IDeviceHardware result;
  lock (m_lock)
  {
   result = m_deviceHardware;
  }
  return result;
 }

 public virtual IDeviceCapabilities GetDeviceCapabilities() {
  IDeviceCapabilities result;
  lock (m_lock)
  {
   result = m_deviceCapabilities;
  }
  return result;
 }

 public virtual IDeviceStatus GetDeviceStatus() {
  IDeviceStatus result;
  lock (m_lock)
  {
   result = m_deviceStatus;
  }
  return result;
 }

 public virtual IDeviceRadio GetDeviceRadioInformation() {
  IDeviceRadio result;
  lock (m_lock)
  {
   result = m_deviceRadio;
  }
  return result;
 }

 public virtual IDevicePerimeters GetDevicePerimeters() {
  IDevicePerimeters result;
  lock (m_lock)
  {
   result = m_devicePerimeters;
  }
  return result;
 }

 public virtual IDevicePolicyRestrictions GetDevicePolicyRestrictions() {
  IDevicePolicyRestrictions result;
  lock (m_lock)
  {
   result = m_devicePolicyRestrictions;
  }
  return result;
 }

 public virtual IDeviceModules GetDeviceModules() {
  return null;
 }

 public virtual IDeviceALXGroups GetDeviceALXGroups() {
  return null;
 }

 public virtual IDeviceServiceBooks GetDeviceServiceBooks() {
  return null;
 }
}
