/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace CalneVio.Media.View.FileSystem
{
    public partial class GallaViaFsdsView : UserControl
    {
        public GallaViaFsdsView()
        {
            InitializeComponent();
        }
    }
}
