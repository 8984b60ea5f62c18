/*
 * Code-behind for a user control whose constructor only loads its XAML markup; the layout and
 * bindings are defined in that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CalneVio.Common.Diagnostics;
using CalneVio.Common.View;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for FilesNotTransferredView.xaml
    /// </summary>
    public partial class FilesNotTransferredView : UserControl
    {
        public FilesNotTransferredView()
        {
            InitializeComponent();
        }
    }
}
