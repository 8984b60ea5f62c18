/*
 * Code-behind for the media options view that only loads its XAML layout. No logic is added in
 * code.
 */
using System.Windows;
using System.Windows.Controls;

using CalneVio.Services.Configuration;
using CalneVio.Common;
using Microsoft.Practices.Composite.Presentation.Commands;

namespace CalneVio.Media.View
{	
	/// <summary>
	/// Interaction logic for MediaOptionsView.xaml
	/// </summary>
	public partial class MediaOptionsView : UserControl
	{
        #region CTOR

		public MediaOptionsView()
		{
			this.InitializeComponent();
		}

		#endregion
    }
}
