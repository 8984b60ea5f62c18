using System.Windows.Controls;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Defines the view for managing composite cradle connection assignments.
    /// </summary>
    public partial class CompositeRangeView : UserControl
    {
        #region Constructor
        public CompositeRangeView()
        {
            // Loads the XAML markup defined for this control.
            InitializeComponent();
        }
        #endregion


    }
}
