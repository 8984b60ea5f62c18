using System.Windows;
using System.Windows.Controls;

namespace CalneVio.CertSync.View
{
	/// <summary>
	/// Interaction logic for CertSyncFrequency.xaml
	/// </summary>
	public partial class CertSyncFrequency : UserControl
	{
		/// <summary>
		/// Holds only the resync check box and has no logic beyond loading the XAML.
		/// </summary>
		public CertSyncFrequency()
		{
			InitializeComponent();
		}
	}
}
