/*
 * Supplies a ProfileProvider subclass that adds no behaviour of its own beyond its base class.
 */
namespace iAnywhere.SyncApi.Configuration
{
    public class EmptyProfileProvider : ProfileProvider
    {
        public EmptyProfileProvider( GeneralProvider generalProvider, int profileId )
            : base( generalProvider, profileId )
        {
        }
    }
}
