using System;
using System.Net.NetworkInformation;

namespace Torrora.Common.Filesystem
{
	/// <summary>
	///     Checks that the host of a UNC path answers an ICMP echo.
	/// </summary>
	public class NetworkPing : INetworkPing
	{
		public const int DefaultTimeout = 1000;

		public bool Send(UncPath uncPath)
		{
			return Send(uncPath, DefaultTimeout);
		}

		public bool Send(UncPath uncPath, int timeout)
		{
			try
			{
				using (var ping = new Ping())
				{
					return ping.Send(uncPath.HostName, timeout).Status == IPStatus.Success;
				}
			}
			catch (PingException)
			{
				return false;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}
	}

	/// <summary>
	///     Runs calls against network paths only when their host answers, so an absent host does not hold the caller for
	///     the long Win32 network time-out.
	/// </summary>
	public class NetworkMethods
	{
		private static readonly NetworkMethods _instance = new NetworkMethods(new NetworkPing());
		private readonly INetworkPing _ping;

		public NetworkMethods(INetworkPing ping)
		{
			_ping = ping;
		}

		public static NetworkMethods Instance
		{
			get { return _instance; }
		}

		/// <summary>
		///     Runs the call when the host of the path answers (attempted is then true) and returns its result; false otherwise.
		/// </summary>
		public bool Call(UncPath uncPath, Func<bool> call, out bool attempted)
		{
			attempted = _ping.Send(uncPath);
			return attempted && call();
		}
	}
}
