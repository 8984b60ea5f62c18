/*
 * Holds device information records, one slot per kind, behind a single lock so different threads
 * can read and replace them. Each slot starts null and stays so until a caller stores a value, so
 * a null read means nothing has been stored yet. Each get or set holds the lock only for that one
 * field access. Reading two slots is therefore not atomic as a pair, and the lock does not guard
 * the objects the slots point to.
 */
using System;
using System.Xml.Schema;

using Torrora.Common.Filesystem;
using Torrora.Common.Utilities;

using CalneVio.Services.Interfaces;
using CalneVio.Services.Common;
using CalneVio.Services.FileSystem;
using CalneVio.Services.Logging;
using CalneVio.Services.Device.HttpControlChannel;
using CalneVio.Services.Device.Interfaces;


using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Regions;

namespace CalneVio.Services.Device.HandheldAgent
{
	//All of the handheld alx updates are only valid for the lifetime of the IHandheldAgentService
	//and it's DeviceInternal.  We only need a cold cache because we get these from the device
	//itself, so we can cache all of the values until the device is disconnected.
	class HandheldAgentCache
	{
		/// <summary>
		/// One lock shared by every slot; being private, no outside code can take the same lock and
		/// block these accessors.
		/// </summary>
		private Object m_lock;
		
		private IDeviceSoftware m_deviceSoftware;
		private IDeviceHardware m_deviceHardware;

		private IDeviceModules m_deviceModules;
		private IDeviceALXGroups m_deviceALXGroups;
		private IDeviceCapabilities m_deviceCapabilities;

		private IDeviceStatus m_deviceStatus;
		private IDeviceServiceBooks m_deviceServiceBooks;
		private IDeviceRadio m_deviceRadio;

		private IDevicePerimeters m_devicePerimeters;

		/// <summary>
		/// m_deviceHardware is not assigned here but, as a reference field, it also starts null.
		/// </summary>
		public HandheldAgentCache()
		{
			m_lock = new Object();

			m_deviceSoftware = null;			

			m_deviceModules = null;
			m_deviceALXGroups = null;
			m_deviceCapabilities = null;


			m_deviceStatus = null;
			m_deviceServiceBooks = null;
			m_deviceRadio = null;

			m_devicePerimeters = null;
		}

		public IDeviceSoftware DeviceSoftware 
		{
			// A caller's get followed by its own set is two separate lock sections, so two threads
			// that both see null can both load and store a value, and the last store wins.
			get { lock (m_lock) { return m_deviceSoftware;}}
			set { lock (m_lock) { m_deviceSoftware = value;}}
		}

		public IDeviceHardware DeviceHardware
		{
			get { lock (m_lock) { return m_deviceHardware; } }
			set { lock (m_lock) { m_deviceHardware = value; } }
		}

		public IDeviceModules DeviceModules
		{
			get { lock (m_lock) { return m_deviceModules; } }
			set { lock (m_lock) { m_deviceModules = value; } }
		}

		public IDeviceALXGroups DeviceALXGroups
		{
			get { lock (m_lock) { return m_deviceALXGroups; } }
			set { lock (m_lock) { m_deviceALXGroups = value; } }
		}

		public IDeviceCapabilities DeviceCapabilities
		{
			get { lock (m_lock) { return m_deviceCapabilities; } }
			set { lock (m_lock) { m_deviceCapabilities = value; } }
		}

		public IDeviceStatus DeviceStatus
		{
			get { lock (m_lock) { return m_deviceStatus; } }
			set { lock (m_lock) { m_deviceStatus = value; } }
		}

		public IDeviceServiceBooks DeviceServiceBooks
		{
			get { lock (m_lock) { return m_deviceServiceBooks; } }
			set { lock (m_lock) { m_deviceServiceBooks = value; } }
		}

		public IDeviceRadio DeviceRadio
		{
			get { lock (m_lock) { return m_deviceRadio; } }
			set { lock (m_lock) { m_deviceRadio = value; } }
		}

		public IDevicePerimeters DevicePerimeters
		{
			get { lock (m_lock) { return m_devicePerimeters; } }
			set { lock (m_lock) { m_devicePerimeters = value; } }
		}
	}
}
