using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for CollectionCategoryGroupingSelectorControl.xaml
    /// </summary>
    public partial class CollectionCategoryGroupingSelectorControl : UserControl
    {
        /// <summary>
        /// Constructs a new CollectionCategoryGroupingSelectorControl
        /// </summary>
        public CollectionCategoryGroupingSelectorControl()
        {
            // Loads the XAML that shows the grouping selector combo box.
            InitializeComponent();
        }

        /// <summary>
        /// The dependency property for the style of the combo box.
        /// </summary>
        public static readonly DependencyProperty ComboBoxStyleProperty = DependencyProperty.Register(ComboBoxStylePropertyName, typeof(Style), typeof(CollectionCategoryGroupingSelectorControl));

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
            // The wrapper only forwards to GetValue and SetValue; bindings bypass it and go
            // straight to the dependency property.
            get { return (Style)GetValue(ComboBoxStyleProperty); }
            set { SetValue(ComboBoxStyleProperty, value); }
        }

    }

}
