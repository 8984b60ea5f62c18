/*
 * Shows a hint over an empty text box while the text binds through the model set as DataContext.
 * The hint is rechecked on every model property change, not only on Text.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.IPModem.ViewModel;

namespace CalneVio.IPModem.View
{
    public partial class HintTextBoxControl : UserControl
    {
        public HintTextBoxControl(HintTextBoxControlModel model)
        {
            InitializeComponent();
            DataContext = model;
            model.PropertyChanged += (s, e) => ShowHint(model);
            ShowHint(model);
        }

        private void ShowHint(HintTextBoxControlModel model)
        {
            hint.Visibility = model.HasHintText && string.IsNullOrEmpty(model.Text) ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
