/*
 * Declares a view model with no fields or behavior; its constructor does nothing.
 */
using CalneVio.Services.PolicyManager;
using CalneVio.Common.ViewModel;
using CalneVio.Common;

namespace CalneVio.CertSync.ViewModel
{
    class ServersViewViewModel
    {

        #region Constructors
        public ServersViewViewModel()
        {
        }
    }
    #endregion
}
