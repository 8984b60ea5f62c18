/*
 * Service object that hands its validator to the base class and keeps a cache and a loader for
 * later use; the constructor stores both references without checking them for null.
 */
using CalneVio.Services.Device.Interfaces;

namespace CalneVio.Services.Device.HandheldAgent
{
	internal partial class HandheldAgentImpl : InternalDeviceServiceValidator, IHandheldAgentService
	{
		private HandheldAgentCache m_handheldAgentCache;
		private IHandheldAgentLoader m_agentLoader;

		internal HandheldAgentImpl(IDeviceServiceValidator serviceValidator, IHandheldAgentLoader agentLoader, HandheldAgentCache handheldAgentCache)
			: base(serviceValidator)
		{
			m_handheldAgentCache = handheldAgentCache;
			m_agentLoader = agentLoader;
		}
	}
}
