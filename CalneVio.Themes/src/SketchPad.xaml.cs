/*
 * WPF user control code-behind whose constructor only loads its companion markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CalneVio.Themes {
	public partial class SketchPad : UserControl {
		public SketchPad() {
			// Elements named in the markup stay null until this call runs.
			this.InitializeComponent();
		}
	}
}
