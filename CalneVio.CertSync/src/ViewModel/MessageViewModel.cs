/*
 * Shows a modal message window owned by the caller and closes it when OkCommand runs.
 */
using System.Windows;
using CalneVio.Common;
using CalneVio.Common.ViewModel;
using CalneVio.CertSync.Resources;
using CalneVio.CertSync.View;

namespace CalneVio.CertSync.ViewModel
{
	public class MessageViewModel : ViewModelBase
	{
		private MessageView _view;

		public CertSyncErrors ErrorCertificates { get; set; }
		public CommandBase OkCommand { get; private set; }

		public MessageViewModel()
		{
			OkCommand =
				new CommandBase(
					p =>
					{
						OkExecute();
					});
		}

		internal void OkExecute()
		{
			_view.Close();
		}

		public bool ShowView(Window owner)
		{
			bool result = true;

			_view = new MessageView(this);
			_view.Owner = owner;

			_view.ShowDialog();

			// Only an explicit false DialogResult makes the result false; true or null leave it
			// true.
			if (!_view.DialogResult ?? false)
				result = false;

			// The view is dropped after closing, so OkExecute needs a view that is still shown.
			_view = null;

			return result;
		}
	}
}
