/*
 * Presents another IProgressViewModel through the ProgressViewModel type. Each hidden member reads
 * from the wrapped object, and every property change the wrapped object raises is re-raised here
 * under the same name.
 */
using Torrora.Common.Utilities;
using System.Windows.Input;
using IValidatable = Torrora.Common.Utilities.IValidatable;
using Validate = Torrora.Common.Utilities.Validate;

namespace CalneVio.Common.ViewModel
{
    public class WrappedProgressViewModel : ProgressViewModel
    {
        #region Properties
        IProgressViewModel ProgressViewModel { get; set; }
        #endregion

        #region Constructor
        public WrappedProgressViewModel(IProgressViewModel iProgressViewModel)
        {
            Validate.ParamNotNull(iProgressViewModel, "iProgressViewModel");
            this.ProgressViewModel = iProgressViewModel;

            var notifyPropChanged = ProgressViewModel as System.ComponentModel.INotifyPropertyChanged;
            if (notifyPropChanged != null)
            {
                // The subscription is never removed, so the wrapped object keeps this wrapper
                // reachable for as long as the wrapped object lives.
                notifyPropChanged.PropertyChanged += (sender, propertyChangedArgs) =>
                    {
                        OnPropertyChanged(propertyChangedArgs.PropertyName);
                    };
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Declared with new, so these members replace the base ones only when accessed through
        /// this type; a ProgressViewModel-typed reference reads the base values.
        /// </summary>
        public new string Description
        {
            get { return ProgressViewModel.Description; }
        }

        public new bool CancelEnabled
        {
            get { return ProgressViewModel.CancelEnabled; }
        }

        public new ICommand CancelCommand
        {
            get { return ProgressViewModel.CancelCommand; }
        }

        public new int ProgressValue
        {
            get
            {
                return ProgressViewModel.ProgressValue;
            }

            // Assignments are discarded; the value always comes from the wrapped object.
            set
            {
            }
        }

        public new int ProgressMaxValue
        {
            get 
            {
                return ProgressViewModel.ProgressMaxValue;
            }
        }

        public new int ProgressMinValue
        {
            // Fixed at zero, whatever the wrapped object reports.
            get { return 0; }
        }
        #endregion
    }
}
