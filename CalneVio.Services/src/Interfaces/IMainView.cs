/*
 * Main-view contract with one call to refresh the shown sync time.
 */
namespace CalneVio.Services.Interfaces
{
    public interface IMainView
    {
        void UpdateSyncTime();
    }
}
