namespace net.torrora.bb.platform.utility.tle
{
	/// <summary>
	/// Tags shared by every TLE object: END (tag 0) closes an object's tagged fields, as
	/// TLEEnumeration writes and reads it.
	/// </summary>
	public static class TLEBase
	{
		public const int END = 0;
	}
}
