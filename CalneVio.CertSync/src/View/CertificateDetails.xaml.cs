using System.Windows;

namespace CalneVio.CertSync.View
{
	/// <summary>
	/// Interaction logic for CertificateDetails.xaml
	/// </summary>
	public partial class CertificateDetails : Window
	{
		/// <summary>
		/// Content comes from the XAML alone and there is no code-behind logic.
		/// </summary>
		public CertificateDetails()
		{
			InitializeComponent();
		}
	}
}
