/*
 * A reusable music-source picker. Its selection handler runs a command that the host supplies
 * through a dependency property, and a second dependency property lets the host restyle the
 * ComboBox. The handler skips events whose sender is not a ComboBox and events where the selection
 * was cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Automation;

using CalneVio.Common.Diagnostics;
using CalneVio.Media.ViewModel.Music;

namespace CalneVio.Media.View
{
    /// <summary>
    /// Interaction logic for MusicSourceUserControl.xaml
    /// </summary>
    public partial class MusicSourceUserControl : UserControl
    {      
        /// <summary>
        /// The registered name, MusicSourceSelectionChangedCommand, is the name XAML and bindings
        /// use, and it matches the wrapper property below rather than this field's name; the
        /// wrapper only reads and writes through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty MusicSourceSelectionChangedProperty =
            DependencyProperty.Register("MusicSourceSelectionChangedCommand", typeof(System.Windows.Input.ICommand), typeof(MusicSourceUserControl));

        private const string MusicSourceSelectionChangedCommandName = "MusicSourceSelectionChangedCommand";

        public static readonly DependencyProperty ComboBoxStyleProperty =
            DependencyProperty.Register("ComboBoxStyle", typeof(System.Windows.Style), typeof(MusicSourceUserControl));

        private const string ComboBoxStylePropertyName = "ComboBoxStyle";      

        public MusicSourceUserControl()
        {
            InitializeComponent();
        }

        public System.Windows.Input.ICommand MusicSourceSelectionChangedCommand
        {
            get { return (System.Windows.Input.ICommand)this.GetValue(MusicSourceSelectionChangedProperty); }
            set
            {
                this.SetValue(MusicSourceSelectionChangedProperty, value);
            }
        }       
        
        /// <summary>
        ///  Event handler for Music source selector
        /// </summary>
        private void MusicSourceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox musicSourceSelection = sender as ComboBox;
            // SelectedIndex is -1 when the selection is cleared, so those changes do not run the
            // command.
            if ((musicSourceSelection == null) || (musicSourceSelection.SelectedIndex < 0))
            {
                return;
            }

            if (MusicSourceSelectionChangedCommand != null)
            {
                // The command receives a null parameter, so the chosen source is not passed along
                // and the command has to get it elsewhere.
                MusicSourceSelectionChangedCommand.Execute(null);
            }
        }

        public System.Windows.Style ComboBoxStyle
        {
            get { return (System.Windows.Style)this.GetValue(ComboBoxStyleProperty); }

            set
            {
                this.SetValue(ComboBoxStyleProperty, value);
            }
        }        
    }
}
