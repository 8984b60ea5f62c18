/*
 * Holds an observable collection of embedded dialog view models, and a method that takes the
 * device whose dialogs it sets as active.
 */
using System.Collections.ObjectModel;
using CalneVio.Common.ViewModel;
using CalneVio.Services.Device;

namespace CalneVio.Shell.ViewModel
{
	public interface IInternalDialogController
	{
		ObservableCollection<EmbeddedContentViewModel> DialogCollection { get; }

		void SetActiveDeviceDialogs(IDevice device);
	}
}
