/*
 * Exposes an auto-connection flag and an EventHandler event that subscribers attach to.
 */
using System;

namespace CalneVio.Shell.Interfaces
{
	public interface IDeviceConnectionManager
	{
		event EventHandler OnAutoConnectionEnabledUpdate;

		bool AutoConnectionEnabled { get; }
	}
}
