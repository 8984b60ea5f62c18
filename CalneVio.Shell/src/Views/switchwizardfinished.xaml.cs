/*
 * Shows a plain wizard-finished window that, once its native window exists, applies the
 * fixed-dialog style through the shared window helper and has no other logic.
 */
namespace CalneVio.Shell.Views
{
    using System.Windows;
    using CalneVio.Common.View;

    /// <summary>
    /// Interaction logic for SwitchWizardFinished.xaml
    /// </summary>
    public partial class SwitchWizardFinished : Window
    {
        public SwitchWizardFinished()
        {
            this.InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.FixedDialog);
        }
    }
}
