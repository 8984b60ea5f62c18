/*
 * Holds the address of a tour page and whether the tour window shows its chrome; the window style
 * is derived from that flag.
 */
using System;
using System.Windows.Controls;

using CalneVio.Common;
using CalneVio.Services.Device;
using CalneVio.Common.ViewModel;
using CalneVio.Shell.Views;

using CalneVio.Shell.Resources;
using System.Windows;

namespace CalneVio.Shell.ViewModel
{
	public class TourViewModel : ViewModelBase
	{
		private bool _isChromeVisible;

        public bool IsChromeVisible
        {
            get { return _isChromeVisible; }
            set 
            { 
                _isChromeVisible = value;
                // Only IsChromeVisible is notified; WindowStyle reads the same field but raises no
                // notification of its own.
                OnPropertyChanged("IsChromeVisible");
            }
        }

		public Uri TourUri { get; set; }
	
		public WindowStyle WindowStyle 
		{
			get 
			{ 
				// Showing chrome gives a ToolWindow border; hiding chrome gives no window border (None).
				return _isChromeVisible ? WindowStyle.ToolWindow : 
										  WindowStyle.None; 
			}
		}

		public TourViewModel(Uri tourUri, bool showChrome)
		{
            // Sets the field directly, so no notification is raised.
            _isChromeVisible = showChrome;
            TourUri = tourUri;
		}
	}
}
