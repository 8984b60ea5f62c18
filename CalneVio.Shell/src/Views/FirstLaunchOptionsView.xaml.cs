/*
 * Code-behind for the first-launch options window; it only loads its XAML.
 */
using System.Windows;

using CalneVio.Services.Configuration;

namespace CalneVio.Shell.Views
{
    public partial class FirstLaunchOptionsView : Window
    {
        public FirstLaunchOptionsView()
        {
            this.InitializeComponent();
        }
    }
}
