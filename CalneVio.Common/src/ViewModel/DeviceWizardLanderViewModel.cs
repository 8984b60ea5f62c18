/*
 * Abstract content view model base that adds a public, assignable OnFinished event handler field.
 */
using System;

namespace CalneVio.Common.ViewModel
{
    public abstract class DeviceWizardLanderViewModel : ApplicationContentViewModel
    {
        public EventHandler OnFinished;

        protected DeviceWizardLanderViewModel()
        {
        }
    }
}
