/*
 * Code-behind for a settings user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalneVio.DataSync.Organizer.View
{
    /// <summary>
    /// Interaction logic for YahooSettingView.xaml
    /// </summary>
    public partial class YahooSettingView : UserControl
    {
        public YahooSettingView()
        {
            InitializeComponent();
        }


    }
}
