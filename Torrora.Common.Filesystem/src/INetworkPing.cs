/*
 * Probes a UNC path for reachability, with or without a timeout.
 */
namespace Torrora.Common.Filesystem
{
	public interface INetworkPing
	{
		bool Send(UncPath uncPath, int timeout);
		bool Send(UncPath uncPath);
	}
}
