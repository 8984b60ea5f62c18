/*
 * Accepts all work whatever was last handed out, so each Add replaces the waiting item.
 */
namespace CalneVio.Services.Tasks.Runner
{
    public class MostRecentWorkDefaultFilter : IMostRecentWorkFilter
    {
        #region IMostRecentWorkFilter Members

        public bool TryProcessNextWork(IWork currentWork, IWork nextWork)
        {
            return true;
        }

        #endregion
    }
}
