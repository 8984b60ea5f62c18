/*
 * Builds collections that keep only the latest work and passes on the filter given at
 * construction. Without one, each collection gets the default filter, which accepts every item.
 */
namespace CalneVio.Services.Tasks.Runner
{
    public class MostRecentOnlyWorkFactory : IWorkCollectionFactory
    {
        #region Fields
        private IMostRecentWorkFilter _filter;
        #endregion

        #region Constructors
        public MostRecentOnlyWorkFactory()
        {
        }

        public MostRecentOnlyWorkFactory(IMostRecentWorkFilter filter)
        {
            _filter = filter;
        }
        #endregion

        #region IWorkCollectionFactory Members
        public IWorkCollection Create()
        {
            if(_filter != null)
            {
                return new MostRecentOnlyWorkCollection(_filter);
            }
            return new MostRecentOnlyWorkCollection();
        }
        #endregion
    }
}
