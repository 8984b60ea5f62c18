/*
 * Creates an adapter by reflection. It looks up the info type's schema versions and calls the
 * registered adapter type's constructor that takes those versions.
 */
using System.Reflection;

namespace Torrora.Media.DataAccess
{
	public class InfoAdapterFactory : IInfoAdapterFactory
	{
		private readonly DataSchema _dataSchema;

		public InfoAdapterFactory(DataSchema dataSchema)
		{
			_dataSchema = dataSchema;
		}

		public IInfoAdapter GetInfoAdapter(InfoType infoType)
		{
			ObjectVersions versions = _dataSchema.GetObjectVersions(infoType);

			return (IInfoAdapter)
				versions.AdapterType.InvokeMember("ctor", BindingFlags.CreateInstance, null, null, new object[] {versions});
		}
	}
}
