using System.Windows;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>Both values of one conflicting field (its data context is the conflict's field row).</summary>
    public partial class ConflictedFieldsDetailsView : Window
    {
        public ConflictedFieldsDetailsView()
        {
            InitializeComponent();
        }
    }
}
