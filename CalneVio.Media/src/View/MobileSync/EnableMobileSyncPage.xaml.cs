/*
 * Code-behind for the mobile sync enabling page that only loads its XAML markup and defines no
 * other behaviour.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.Common;
using CalneVio.Common.ViewModel;

namespace CalneVio.Media.View.MobileSync
{
	/// <summary>
	/// Interaction logic for EnableMobileSyncPage.xaml
	/// </summary>
	public partial class EnableMobileSyncPage : Page
	{
        #region CTOR

		public EnableMobileSyncPage()
		{
			this.InitializeComponent();
		}

		#endregion
	}
}
