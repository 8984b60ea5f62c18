/*
 * Reads the device's handheld-agent records from the native device and keeps them in a cache.
 * HandheldAgentLoader.Load gets a fresh DeviceAgent from the raw device and hands it to a
 * callback. The callback wraps the native records in the Impl classes, and Load releases the agent
 * in a finally block. HandheldAgentImpl.Get reads the matching property of m_handheldAgentCache
 * and, depending on the load type, either returns it or calls a loader method and writes the
 * result back. The wrapper classes keep the native pointers they are given, and BundleVersion and
 * the IT policy TimeStamp derive values from them.
 */
using System;
using System.Collections.Generic;
using NativeDevice;

namespace CalneVio.Services.Device.HandheldAgent
{
    /// <summary>
    /// Loads the device's handheld-agent records through the native DeviceAgent; each wrapper owns
    /// the record it is given.
    /// </summary>
    internal unsafe partial class HandheldAgentLoader
    {
        /// <summary>
        /// The callback holds the agent only while it runs, because Load releases it as soon as the
        /// callback returns, so the pointer must not be kept.
        /// </summary>
        private delegate T AgentCall<T>(DeviceAgent* agent);

        /// <summary>
        /// Every loader method here except LoadDeviceALXGroups goes through Load. ValidateService
        /// runs first, so a failing service check throws before any agent is obtained.
        /// </summary>
        private T Load<T>(AgentCall<T> call)
        {
            ValidateService();

            // Each load asks the raw device for its own agent instead of reusing one between
            // calls.
            DeviceAgent* agent = m_device.RawDevice->GetDeviceAgent();
            try
            {
                return call(agent);
            }
            finally
            {
                // This runs even when the callback throws, for example while a wrapper is being
                // built, so every agent obtained here is released once.
                DeviceAgent.Release(agent);
            }
        }

        public virtual IDeviceSoftware LoadDeviceSoftware()
        {
            // C# evaluates arguments left to right, so the software record is loaded before the IT
            // policy record, and both come from the same agent.
            return Load<IDeviceSoftware>(agent => new DeviceSoftwareImpl(agent->LoadSoftware(), new DeviceITPolicyImpl(agent->LoadITPolicy())));
        }

        public virtual IDeviceHardware LoadDeviceHardware()
        {
            return Load<IDeviceHardware>(agent => new DeviceHardwareImpl(agent->LoadHardware()));
        }

        public virtual IDeviceModules LoadDeviceModules()
        {
            return Load<IDeviceModules>(agent =>
            {
                List<IDeviceModule> modules = new List<IDeviceModule>();
                // The module count is asked again on every pass. A count of zero gives an empty
                // list, which is still wrapped and returned.
                for (int i = 0; i < agent->GetModuleCount(); i++)
                {
                    // Modules are loaded by index from 0 to count minus one, so the list keeps the
                    // agent's order.
                    modules.Add(new DeviceModuleImpl(agent->LoadModule(i)));
                }
                return new DeviceModulesImpl(modules);
            });
        }

        /// <summary>The device reports no ALX groups of its own: groups come with .alx installs.</summary>
        public virtual IDeviceALXGroups LoadDeviceALXGroups()
        {
            // No agent is opened and nothing is validated here. Each call builds a new empty list,
            // which Get then stores in the cache like any loaded value.
            return new DeviceALXGroupsImpl(new List<IDeviceALXGroup>());
        }

        public virtual IDeviceCapabilities LoadDeviceCapabilities()
        {
            // The capabilities and their info come from the same agent and are paired in one
            // wrapper.
            return Load<IDeviceCapabilities>(agent => new DeviceCapabilitiesImpl(agent->LoadCapabilities(), agent->LoadCapabilityInfo()));
        }

        public virtual IDeviceStatus LoadDeviceStatus()
        {
            return Load<IDeviceStatus>(agent => new DeviceStatusImpl(agent->LoadStatus()));
        }

        /// <summary>The service books injected through activation.</summary>
        public virtual IDeviceServiceBooks LoadDeviceServiceBooks()
        {
            return Load<IDeviceServiceBooks>(agent =>
            {
                List<IDeviceServiceBook> books = new List<IDeviceServiceBook>();
                // Same pattern as LoadDeviceModules: indices run from 0 to count minus one, and an
                // empty list is wrapped when the count is zero.
                for (int i = 0; i < agent->GetServiceBookCount(); i++)
                {
                    books.Add(new DeviceServiceBookImpl(agent->LoadServiceBook(i)));
                }
                return new DeviceServiceBooksImpl(books);
            });
        }
    }

    /// <summary>
    /// Answers from the cache or loads afresh as the load type asks: Cached only reads the cache,
    /// Current always loads (and refreshes the cache), CachedOrCurrent loads what is not cached.
    /// </summary>
    internal partial class HandheldAgentImpl
    {
        /// <summary>
        /// The cache is read first in every case. Cached returns that value even when it is null,
        /// and Current always loads. Any other type returns a non-null cached value and loads only
        /// when the cache holds null. Example: with CachedOrCurrent and a cached hardware object,
        /// no agent is opened; with Current the same call opens one and replaces the cached object.
        /// </summary>
        private T Get<T>(HandheldAgentLoadType type, Func<T> cached, Func<T> load, Action<T> store) where T : class
        {
            ValidateService();

            T value = cached();
            if (type == HandheldAgentLoadType.Cached || (value != null && type != HandheldAgentLoadType.Current))
            {
                return value;
            }

            // If load throws, store is never reached, so the cache keeps its previous value.
            value = load();
            // A null result from the loader is stored too, so the next CachedOrCurrent call loads
            // again.
            store(value);
            return value;
        }

        public virtual IDeviceSoftware GetDeviceSoftware(HandheldAgentLoadType type)
        {
            // Each getter pairs one cache property with its loader method and a setter lambda, so
            // a new record type needs all three pieces.
            return Get(type, () => m_handheldAgentCache.DeviceSoftware, m_agentLoader.LoadDeviceSoftware, v => m_handheldAgentCache.DeviceSoftware = v);
        }

        public virtual IDeviceHardware GetDeviceHardware(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DeviceHardware, m_agentLoader.LoadDeviceHardware, v => m_handheldAgentCache.DeviceHardware = v);
        }

        public virtual IDeviceModules GetDeviceModules(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DeviceModules, m_agentLoader.LoadDeviceModules, v => m_handheldAgentCache.DeviceModules = v);
        }

        public virtual IDeviceALXGroups GetDeviceALXGroups(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DeviceALXGroups, m_agentLoader.LoadDeviceALXGroups, v => m_handheldAgentCache.DeviceALXGroups = v);
        }

        public virtual IDeviceCapabilities GetDeviceCapabilities(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DeviceCapabilities, m_agentLoader.LoadDeviceCapabilities, v => m_handheldAgentCache.DeviceCapabilities = v);
        }

        public virtual IDeviceStatus GetDeviceStatus(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DeviceStatus, m_agentLoader.LoadDeviceStatus, v => m_handheldAgentCache.DeviceStatus = v);
        }

        public virtual IDeviceStatus GetDeviceStatus()
        {
            // The overload without a parameter always loads fresh status and refreshes the cache.
            return GetDeviceStatus(HandheldAgentLoadType.Current);
        }

        public virtual IDeviceServiceBooks GetDeviceServiceBooks(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DeviceServiceBooks, m_agentLoader.LoadDeviceServiceBooks, v => m_handheldAgentCache.DeviceServiceBooks = v);
        }

        public virtual IDeviceRadio GetDeviceRadioInformation(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DeviceRadio, m_agentLoader.LoadDeviceRadioInformation, v => m_handheldAgentCache.DeviceRadio = v);
        }

        public virtual IDevicePerimeters GetDevicePerimeters(HandheldAgentLoadType type)
        {
            return Get(type, () => m_handheldAgentCache.DevicePerimeters, m_agentLoader.LoadDevicePerimeters, v => m_handheldAgentCache.DevicePerimeters = v);
        }
    }

    internal unsafe partial class DeviceHardwareImpl
    {
        internal DeviceHardwareImpl(tagHandheldHardware* hardware) { m_handheldHardware = hardware; }
    }

    internal unsafe partial class DeviceSoftwareImpl
    {
        internal DeviceSoftwareImpl(tagHandheldSoftware* software, IDeviceITPolicy itpolicy)
        {
            m_handheldSoftware = software;
            m_itpolicy = itpolicy;
        }

        /// <summary>The apps version with the bundle number as its fourth part (null without a bundle).</summary>
        public virtual string BundleVersion
        {
            get
            {
                // BundleNumber decides whether a bundle version exists at all; GallaViaVersion is
                // read only when it has a value.
                uint? bundle = BundleNumber;
                if (!bundle.HasValue)
                {
                    return null;
                }

                // Example: GallaViaVersion "10.2" with bundle 1234 splits into ["10","2"]. The
                // resize adds a null third part, which becomes "0", giving "10.2.0.1234". A null
                // version gives "0.0.0.1234".
                string[] parts = (GallaViaVersion ?? "").Split('.');
                Array.Resize(ref parts, 3);
                for (int i = 0; i < 3; i++)
                {
                    parts[i] = string.IsNullOrEmpty(parts[i]) ? "0" : parts[i];
                }
                return string.Join(".", parts) + "." + bundle.Value;
            }
        }
    }

    internal unsafe partial class DeviceStatusImpl
    {
        internal DeviceStatusImpl(tagHandheldStatus* status) { m_status = status; }
    }

    internal unsafe partial class DeviceCapabilitiesImpl
    {
        internal DeviceCapabilitiesImpl(tagHandheldCaps* capabilities, DeviceCapabilityInfo* capabilitiesInfo)
        {
            m_capabilities = capabilities;
            m_capabilitiesInfo = capabilitiesInfo;
        }
    }

    internal unsafe partial class DeviceModuleImpl
    {
        internal DeviceModuleImpl(HandheldModule* module) { m_module = module; }
    }

    internal unsafe partial class DeviceModulesImpl
    {
        /// <summary>
        /// The list reference is stored as given, not copied, so later changes to it show through
        /// the wrapper.
        /// </summary>
        internal DeviceModulesImpl(List<IDeviceModule> modules) { m_listModule = modules; }
    }

    internal unsafe partial class DeviceALXGroup
    {
        internal DeviceALXGroup(HandheldALXGroup* group) { m_alxGroup = group; }
    }

    internal unsafe partial class DeviceALXGroupsImpl
    {
        internal DeviceALXGroupsImpl(List<IDeviceALXGroup> groups) { m_listALXGroup = groups; }
    }

    internal unsafe partial class DeviceServiceBookImpl
    {
        internal DeviceServiceBookImpl(HandheldServiceBook* servicebook) { m_servicebook = servicebook; }
    }

    internal unsafe partial class DeviceServiceBooksImpl
    {
        internal DeviceServiceBooksImpl(List<IDeviceServiceBook> servicebooks) { m_listServicebook = servicebooks; }
    }

    internal unsafe partial class DeviceITPolicyImpl
    {
        internal DeviceITPolicyImpl(tagITPolicyStatus* status) { m_ITPolicyStatus = status; }

        /// <summary>
        /// FromFileTimeUtc reads timeStamp as a Windows file time, counted in 100-nanosecond
        /// intervals since 1601 UTC, and returns a UTC DateTime. It throws for values outside its
        /// supported range.
        /// </summary>
        public virtual DateTime TimeStamp { get { return DateTime.FromFileTimeUtc(m_ITPolicyStatus->timeStamp); } }
    }
}
