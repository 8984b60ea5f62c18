/*
 * WPF user control code-behind whose constructor only builds its markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CalneVio.Themes {
	public partial class TabItemBrush : UserControl {
		public TabItemBrush() {
			// The generated call loads the XAML; without it the control renders empty.
			this.InitializeComponent();
		}
	}
}
