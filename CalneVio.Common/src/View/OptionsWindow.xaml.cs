/*
 * Shows the options dialog bound to an OptionsViewModel and hides its title-bar close button. It
 * closes itself whenever a ConfigurationEvent is published through the application's event
 * aggregator.
 */
using System.Windows;
using System.ComponentModel;
using Torrora.Common.Utilities;
using CalneVio.Common.Events;
using CalneVio.Common.ViewModel;

namespace CalneVio.Common.View
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : Window
    {
        public OptionsWindow()
        {
            InitializeComponent();

            // The parameterless constructor exists for the designer; at runtime it throws, so
            // callers must supply a view model.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                throw new System.InvalidOperationException("This constructor is only intended to be used by designer");
            }
        }

        public OptionsWindow(OptionsViewModel viewModel)
        {
            Validate.ParamNotNull(viewModel, "viewModel");
            InitializeComponent();
            this.DataContext = viewModel;

            // The handler ignores its argument and closes the window on every ConfigurationEvent
            // it receives.
            DesktopApplication.Resolver.Resolve<Microsoft.Practices.Composite.Events.IEventAggregator>()
                .GetEvent<ConfigurationEvent>()
                .Subscribe((arg) => { Close(); });
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowHelper.ResetWindow(this, WinStyle.NO_ICON | WinStyle.NO_CLOSE);
        }
    }
}
