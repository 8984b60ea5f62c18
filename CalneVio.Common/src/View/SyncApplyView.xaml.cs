using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Defines the view for applying user assignments in a composite sync operation.
    /// </summary>
    public partial class SyncApplyView : UserControl
    {
        #region Constructor
        public SyncApplyView()
        {
            // Loads the XAML markup defined for this control.
            InitializeComponent();
        }
        #endregion


    }
}
