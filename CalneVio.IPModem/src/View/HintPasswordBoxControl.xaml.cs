/*
 * Keeps a password box and its model's Text in step in both directions, and shows a hint over the
 * empty box. The constructor pushes Text into the box and listens for model changes. Edits in the
 * box flow back through OnPasswordChanged. Each side writes only when the values differ, so a
 * change does not bounce back and forth.
 */
using System.Windows;
using System.Windows.Controls;
using CalneVio.IPModem.ViewModel;

namespace CalneVio.IPModem.View
{
    /// <summary>
    /// A password box cannot bind its password, so the control copies it to and from the model's Text.
    /// </summary>
    public partial class HintPasswordBoxControl : UserControl
    {
        private readonly HintPasswordBoxControlModel _model;

        public HintPasswordBoxControl(HintPasswordBoxControlModel model)
        {
            InitializeComponent();
            DataContext = _model = model;
            model.PropertyChanged += (s, e) =>
            {
                // Null Text counts as empty, so a null model value and an empty box are equal and
                // the box is not rewritten.
                if (e.PropertyName == "Text" && password.Password != (model.Text ?? string.Empty))
                {
                    password.Password = model.Text ?? string.Empty;
                }
                ShowHint();
            };
            password.Password = model.Text ?? string.Empty;
            ShowHint();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (_model.Text != password.Password)
            {
                _model.Text = password.Password;
            }
        }

        private void ShowHint()
        {
            hint.Visibility = _model.HasHintText && string.IsNullOrEmpty(_model.Text) ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
