/*
 * Declares creation of the adapter for a given info type.
 */
namespace Torrora.Media.DataAccess
{
	public interface IInfoAdapterFactory
	{
		IInfoAdapter GetInfoAdapter(InfoType infoType);
	}
}
