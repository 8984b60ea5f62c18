/*
 * Two values that choose whether a display name check is for a desktop or a device.
 */
namespace CalneVio.Shell.Model
{
	public enum DisplayNameValidationType
	{
		Desktop,
		Device
	}
}
