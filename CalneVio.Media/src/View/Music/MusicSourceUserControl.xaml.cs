using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalneVio.Media.View.Music
{
    /// <summary>
    /// Interaction logic for MusicSourceUserControl.xaml
    /// </summary>
    public partial class MusicSourceUserControl : UserControl
    {
        /// <summary>
        /// The dependency property for the command run when the music source selection changes.
        /// </summary>
        public static readonly DependencyProperty MusicSourceSelectionChangedProperty = DependencyProperty.Register(MusicSourceSelectionChangedCommandPropertyName, typeof(ICommand), typeof(MusicSourceUserControl));

        /// <summary>
        /// Must match the name of the CLR wrapper property so that the registered property can be
        /// set from XAML.
        /// </summary>
        private const string MusicSourceSelectionChangedCommandPropertyName = "MusicSourceSelectionChangedCommand";
        /// <summary>
        /// Gets or sets the command run when the music source selection changes.
        /// </summary>
        public ICommand MusicSourceSelectionChangedCommand
        {
            // The wrapper only forwards to GetValue and SetValue, so no extra logic placed here
            // runs when the value comes from a binding.
            get { return (ICommand)GetValue(MusicSourceSelectionChangedProperty); }
            set { SetValue(MusicSourceSelectionChangedProperty, value); }
        }

        /// <summary>
        /// The dependency property for the style of the combo box.
        /// </summary>
        public static readonly DependencyProperty ComboBoxStyleProperty = DependencyProperty.Register(ComboBoxStylePropertyName, typeof(Style), typeof(MusicSourceUserControl));

        /// <summary>
        /// Must match the name of the CLR property ComboBoxStyle so that XAML and bindings resolve
        /// to the registered property.
        /// </summary>
        private const string ComboBoxStylePropertyName = "ComboBoxStyle";
        /// <summary>
        /// Gets or sets the style of the combo box.
        /// </summary>
        public Style ComboBoxStyle
        {
            // The wrapper only forwards to GetValue and SetValue; bindings set the dependency
            // property directly.
            get { return (Style)GetValue(ComboBoxStyleProperty); }
            set { SetValue(ComboBoxStyleProperty, value); }
        }

        /// <summary>
        /// Create a new MusicSourceUserControl.
        /// </summary>
        public MusicSourceUserControl()
        {
            // Loads the XAML that shows the music source selector.
            InitializeComponent();
        }

    }
}
