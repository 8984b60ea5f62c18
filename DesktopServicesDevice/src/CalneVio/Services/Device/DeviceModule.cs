/*
 * Registers the device services with a Unity container and keeps the container, event aggregator
 * and a resource manager in static fields, so internal code can reach them without injection.
 * Construction stores them, Initialize registers the monitor service, and Dispose clears only the
 * container.
 */
using System;
using System.Reflection;
using System.Resources;

using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Unity;

namespace CalneVio.Services.Device
{
	[Module(ModuleName = "CalneVio.Services.Device")]
	public class DeviceModule : IModule, IDisposable
	{
		/// <summary>
		/// Static, so each new DeviceModule instance overwrites the values stored by the previous
		/// one.
		/// </summary>
		private static IUnityContainer s_container;
		private static IEventAggregator s_eventAggregator;
		private static ResourceManager s_resourceManager;

		public DeviceModule(IUnityContainer container, IEventAggregator eventAggregator)
		{
			s_container = container;
			s_eventAggregator = eventAggregator;
			// Strings come from the DesktopServicesDevice.Language resources in this assembly.
			s_resourceManager = new ResourceManager("DesktopServicesDevice.Language", Assembly.GetExecutingAssembly());
		}

		private void DestructorFunction()
		{
			s_container = null;
		}

		public virtual void Initialize()
		{
			// ContainerControlledLifetimeManager makes the container return one shared
			// DeviceMonitorService for every resolve.
			s_container.RegisterType<IDeviceMonitorService, DeviceMonitorService>(new ContainerControlledLifetimeManager());
		}

		internal static IEventAggregator EventAggregator
		{
			get
			{
				return s_eventAggregator;
			}
		}

		internal static IUnityContainer UnityContainer
		{
			get
			{
				return s_container;
			}
		}

		internal static ResourceManager Resources
		{
			get
			{
				return s_resourceManager;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestructorFunction();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
