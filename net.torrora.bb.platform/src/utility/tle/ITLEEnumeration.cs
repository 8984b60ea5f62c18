using System.Collections;

namespace net.torrora.bb.platform.utility.tle
{
	/// <summary>
	/// An enumeration that can itself be TLE-serialized (implemented by TLEEnumeration).
	/// </summary>
	public interface ITLEEnumeration : IEnumerator, TLEObject
	{
	}
}
