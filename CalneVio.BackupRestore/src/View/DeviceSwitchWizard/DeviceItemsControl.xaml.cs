/*
 * Moves keyboard focus to the first Button inside the control once it has loaded.
 * FindButtonInVisualTree searches the visual tree depth-first, taking children in index order. It
 * matches only elements whose exact type is Button, so subclasses are skipped. It returns null
 * when given null or when no Button is found, and in that case focus stays where it was.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CalneVio.BackupRestore.ViewModel.DeviceSwitchWizard;

namespace CalneVio.BackupRestore.View.DeviceSwitchWizard
{
  /// <summary>
  /// Interaction logic for DeviceItemsControl.xaml
  /// </summary>
  public partial class DeviceItemsControl : UserControl
  {
    public DeviceItemsControl()
    {
      InitializeComponent();
    }

    private void Control_Loaded( object sender, RoutedEventArgs e )
    {
      Button button = FindButtonInVisualTree( this );
      if( button != null ) button.Focus();
    }

    public static Button FindButtonInVisualTree( DependencyObject obj )
    {
      if( obj != null )
      {
        if( obj.GetType() == typeof( Button ) )
        {
          return obj as Button;
        }
        for( int i = 0; i < VisualTreeHelper.GetChildrenCount( obj ); i++ )
        {
          Button sub = FindButtonInVisualTree( VisualTreeHelper.GetChild( obj, i ) );
          if( sub != null ) return sub;
        }
      }
      return null;
    }
  }
}
