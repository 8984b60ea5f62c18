/*
 * Exposes two bool dependency properties that callers and bindings can set and read, and closes
 * the enclosing Popup when the close button is released. The mouse handler walks up the Parent
 * chain from the clicked element and closes the first Popup it finds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.Shell.Views
{
    /// <summary>
    /// Interaction logic for RightSideDeviceSettings.xaml
    /// </summary>
    public partial class RightSideDeviceSettings : UserControl
    {
        /// <summary>
        /// Registered without metadata, so each property defaults to false, the default value of
        /// bool.
        /// </summary>
        public static DependencyProperty InformationCheckedProperty =
            DependencyProperty.Register("InformationChecked", typeof(bool), typeof(RightSideDeviceSettings));
        public static DependencyProperty SettingsCheckedProperty =
            DependencyProperty.Register("SettingsChecked", typeof(bool), typeof(RightSideDeviceSettings));

        public RightSideDeviceSettings()
        {
            InitializeComponent();
        }

        public bool InformationChecked
        {
            get { return (bool)this.GetValue(InformationCheckedProperty); }
            set { this.SetValue(InformationCheckedProperty, value); }
        }
        
        public bool SettingsChecked
        {
            get { return (bool)this.GetValue(SettingsCheckedProperty); }
            set { this.SetValue(SettingsCheckedProperty, value); }
        }

        private void CloseButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // close the popup that hosts the close button
            FrameworkElement fx = sender as FrameworkElement;
            // The loop ends without closing anything if the chain reaches an element with no
            // parent, or a parent that is not a FrameworkElement, before any Popup.
            while(fx != null)
            {
                if(fx.Parent is System.Windows.Controls.Primitives.Popup)
                {
                    (fx.Parent as System.Windows.Controls.Primitives.Popup).IsOpen = false;
                    // Stops at the nearest Popup, so any outer popups stay open.
                    break;
                }
                fx = fx.Parent as FrameworkElement; 
            }
        }   
    }
}
